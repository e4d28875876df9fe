using System;
using UnityEngine;

// NPC 이동 지점 정보 (NPCCtrl.InitAIInfo 에서 TargetPointInfo 로부터 채움)
[Serializable]
public struct stTargetPointInfo
{
	public Vector3 vPoint;
	public float fSpeed;
	public float fRotationSpeed;
	public float fAngleStart;
	public float fAngleEnd;
	public float fStayTime;
}
