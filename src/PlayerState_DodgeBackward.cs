/*
 * Moves the player backward from the firing spot to the hiding spot. On entry it caches the player
 * controller, marks the dodge, stops the bow-draw sound and records the clip length, the start yaw
 * and the yaw change. Each update, while the player is alive, it advances a timer clamped to the
 * clip length and eases the elapsed fraction. It then uses that fraction to slide along the
 * fire-to-hide vector and to blend the yaw. On exit it snaps to the hide transform, resets the
 * zoom and, unless bDraw is set, clears the dodge flag and the trajectory flag that the
 * walk-forward state reads.
 */
using UnityEngine;

public class PlayerState_DodgeBackward : StateMachineBehaviour
{
    #region 멤버 변수
    PlayerCtrl _pcCtrl = null;
    float _dodgeTime = 0f;
    float _dodgeAniTime = 0f;
    float _returnAngle = 0f;
    float _yStartAngle = 0f;
    #endregion

    #region StateMachineBehaviour 콜백 함수
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();
        _pcCtrl._nowDodgeBackward = true;
        _pcCtrl.ResetWaitShotFlag();

        _dodgeAniTime = stateInfo.length;

        SoundMgr.Instance.StopFX(SoundMgr.FXChannel.BOW_DRAW);

        _dodgeTime = 0f;

        _yStartAngle = _pcCtrl.transform.rotation.eulerAngles.y;

        // This is computed once from the angles at entry, and the yaw at the end of the clip is
        // _yStartAngle plus this value.
        _returnAngle = MyUtil.GetVelocityFasterToTarget(_pcCtrl.transform.rotation.eulerAngles.y,
                                                        _pcCtrl._hidePosition.transform.rotation.eulerAngles.y);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (_pcCtrl.GetDeadState() == PlayerCtrl.PlayerDeadState.Live)
        {
            _dodgeTime += InGameMgr.instance.GetInGameDeltaTime(true);

            if (_dodgeTime > _dodgeAniTime)
            {
                _dodgeTime = _dodgeAniTime;
            }

            float percent = MyUtil.GetSignPatternValue(_dodgeTime / _dodgeAniTime);

            float yAngle = _yStartAngle + _returnAngle * percent;

            _pcCtrl.SetPositionAndRotation(_pcCtrl._firePosition.transform.position + _pcCtrl.GetFireToHideVector() * percent, Quaternion.Euler(_pcCtrl._hidePosition.transform.rotation.eulerAngles.x, yAngle, _pcCtrl._hidePosition.transform.rotation.eulerAngles.z));
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (_pcCtrl.GetDeadState() == PlayerCtrl.PlayerDeadState.Live)
        {
            // Snaps to the exact hide transform, since the last update may stop short of a full
            // fraction.
            _pcCtrl.SetPositionAndRotation(_pcCtrl._hidePosition.transform.position, _pcCtrl._hidePosition.transform.rotation);

            InGameMgr.instance._cameraMgr.SetZoom(1, 0, CameraMgr.ZoomPattern.Sin);

            // 연속으로 뒤로 회피하지 않는 경우만 세팅
            if (animator.GetBool("bDraw") == false)
            {
                _pcCtrl._nowDodgeBackward = false;
                _pcCtrl._nextTrajectoryLineActive = false;
            }
        }
    }
    #endregion
}
