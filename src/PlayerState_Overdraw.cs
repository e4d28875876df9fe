/*
 * On entry caches the player controller and passes the camera zoom the state's length divided by
 * its speed, e.g. 1.2 at speed 2 gives 0.6.
 */
using UnityEngine;

public class PlayerState_Overdraw : StateMachineBehaviour
{
    #region 멤버 변수
    PlayerCtrl _pcCtrl = null;
    #endregion

    #region StateMachineBehaviour 콜백 함수
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();

        InGameMgr.instance._cameraMgr.SetZoom(stateInfo.length / stateInfo.speed, 0.06f, CameraMgr.ZoomPattern.Linear);
    }
    #endregion
}
