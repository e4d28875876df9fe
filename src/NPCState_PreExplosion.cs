using UnityEngine;

// 폭발 NPC 의 폭발 전 상태 (tPreExplosion). 상태가 끝나면 폭발: 이펙트와 범위 안 NPC/플레이어에 폭발력.
public class NPCState_PreExplosion : StateMachineBehaviour
{
	private const float _explosionForce = 1000f;

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		NPCCtrl npcCtrl = animator.GetComponentInParent<NPCCtrl>();
		InGameMgr.instance.CreatExplosion(npcCtrl.GetPosition());
		InGameMgr.instance.AddExplosionForce(_explosionForce, npcCtrl.GetPosition(), npcCtrl.GetExplosionRange(), npcCtrl.GetDeadID());
	}
}
