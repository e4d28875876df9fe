/*
 * Animator state hook: on entering the state it finds the MainMenuPCCtrl among the animator's
 * parents; on leaving it resets the tDraw trigger and clears that controller's draw flag.
 */
using UnityEngine;

public class MainMenuHero_OverDraw : StateMachineBehaviour
{
    MainMenuPCCtrl _pcCtrl;

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _pcCtrl = animator.GetComponentInParent<MainMenuPCCtrl>();
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.ResetTrigger("tDraw");
        _pcCtrl.SetDrawFlag(false);
    }    
}
