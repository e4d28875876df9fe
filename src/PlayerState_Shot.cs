/*
 * Fires one arrow per entry into the shot state. Entry clears the draw and shot parameters and the
 * shot trigger, and the first update marks the hand empty, shoots and resets the wait-shot flag.
 */
using UnityEngine;

public class PlayerState_Shot : StateMachineBehaviour
{
    #region 멤버 변수
    PlayerCtrl _pcCtrl = null;
    float _shotDelay = 0;
    bool _shot = false;
    #endregion

    #region StateMachineBehaviour 콜백 함수
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("bDraw", false);
        animator.SetBool("bShot", false);
        animator.ResetTrigger("tShot");

        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();

        _shot = false;
        _shotDelay = 0.0f;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // 화살 발사 딜레이
        if (_shotDelay >= 0.0f && _shot == false)
        {
            _shotDelay -= InGameMgr.instance.GetInGameDeltaTime(true);
            // The delay starts at 0, so even a zero delta fires on the first update because 0 <=
            // 0; after that, _shot blocks any repeat.
            if (_shotDelay <= 0.0f)
            {
                _shot = true;
                _pcCtrl.SetHandEmptyFlag(true);

                _pcCtrl.ShotArrow();
                _pcCtrl.ResetWaitShotFlag();
            }
        }
    }
    #endregion
}
