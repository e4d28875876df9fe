/*
 * Sits on an NPC's collider and passes its physics messages to the NPCCtrl above it, which has no
 * OnTriggerEnter/OnCollisionEnter of its own.
 */
using UnityEngine;

public class NPCColliderRelay : MonoBehaviour
{
	NPCCtrl _npcCtrl;

	void Awake()
	{
		_npcCtrl = GetComponentInParent<NPCCtrl>();
	}

	void OnTriggerEnter(Collider coll)
	{
		_npcCtrl.ReciveEventOnTriggerEnter(coll);
	}

	void OnCollisionEnter(Collision coll)
	{
		_npcCtrl.ReciveEventOnCollisionEnter(coll);
	}
}
