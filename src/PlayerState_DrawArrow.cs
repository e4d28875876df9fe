/*
 * On entering the draw state, plays the bow-draw sound, caches the player controller, clears the
 * bShot parameter and resets the controller's wait-shot flag.
 */
using UnityEngine;

public class PlayerState_DrawArrow : StateMachineBehaviour
{
    #region 멤버 변수
    PlayerCtrl _pcCtrl = null;
    #endregion

    #region StateMachineBehaviour 콜백 함수
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SoundMgr.Instance.PlayFX(SoundMgr.FXChannel.BOW_DRAW, 1.0f);
        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();
        animator.SetBool("bShot", false);

        _pcCtrl.ResetWaitShotFlag();
    }
    #endregion
}
