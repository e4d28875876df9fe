/*
 * Walks the player from the hiding spot to the firing spot over the state's clip length. Entry
 * plays the draw sound and clears the dodge flag; when _nextTrajectoryLineActive is set, it also
 * re-enables rotation and the trajectory line. Each update moves the player linearly by the
 * clamped elapsed fraction, and exit snaps to the exact fire position.
 */
using UnityEngine;

public class PlayerState_WalkForward : StateMachineBehaviour
{
    #region 멤버 변수
    PlayerCtrl _pcCtrl = null;
    float _walkTime = 0f;
    float _walkAniTime = 0f;
    #endregion


    #region StateMachineBehaviour 콜백 함수
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SoundMgr.Instance.PlayFX(SoundMgr.FXChannel.BOW_DRAW, 1.0f);

        _pcCtrl = animator.GetComponentInParent<PlayerCtrl>();

        _pcCtrl.ResetWaitShotFlag();
        _pcCtrl._nowDodgeBackward = false;

        if (_pcCtrl._nextTrajectoryLineActive == true)
        {
            _pcCtrl.SetRotationPossible(true);
            _pcCtrl.SetActiveTrajectoryLine(true);
            _pcCtrl.SyncTargetAngle();

            // Cleared so the trajectory setup runs only on the first walk after the flag is set.
            _pcCtrl._nextTrajectoryLineActive = false;
        }

        _walkAniTime = stateInfo.length;
        _walkTime = 0f;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _walkTime += InGameMgr.instance.GetInGameDeltaTime(true);

        if (_walkTime > _walkAniTime)
        {
            _walkTime = _walkAniTime;
        }

        // Linear blend: with a 0.8 s clip and a 0.2 s timer, the player stands 25% along the
        // hide-to-fire vector.
        _pcCtrl.SetPosition(_pcCtrl._hidePosition.transform.position + _pcCtrl.GetHideToFireVector() * (_walkTime / _walkAniTime));
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl.SetPosition(_pcCtrl._firePosition.transform.position);
    }
    #endregion
}
