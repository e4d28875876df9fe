/*
 * The on-screen aim stick. Its axes reach PlayerCtrl through CnControls.CnInputManager; this part
 * keeps the stick at the size chosen in the options.
 */
using UnityEngine;

public class ArrowJoystickCtrl : MonoBehaviour
{
	void Start()
	{
		SyncScale();
	}

	public void SyncScale()
	{
		transform.localScale = Vector3.one * DataMgr.Instance.GetJoystickScale();
	}
}
