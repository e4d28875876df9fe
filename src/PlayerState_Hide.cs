/*
 * Stops the bow-draw sound whenever the animator enters this hide state.
 */
using UnityEngine;

public class PlayerState_Hide : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SoundMgr.Instance.StopFX(SoundMgr.FXChannel.BOW_DRAW);
    }
}
