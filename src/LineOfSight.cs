/*
 * SeeByTag finds every object with the given tag and returns true at the first one See accepts.
 * See applies three checks in order: horizontal distance, angle from the facing direction, and
 * whether a raycast hits the BGObject layer. _status is only stored and returned here.
 */
using UnityEngine;

// NPC 시야 (NPC 자식). 정면 좌우 _maxAngle 도, _maxDistance 안에 있고 사이를 배경이 막지 않으면 본다.
public class LineOfSight : MonoBehaviour
{
	public enum Status
	{
		Idle,
		Suspicious,
		Alerted
	}

	public float _maxDistance = 8f;
	public float _maxAngle = 40f;
	private Status _status = Status.Idle;

	public void SetStatus(Status status)
	{
		_status = status;
	}

	public Status GetStatus()
	{
		return _status;
	}

	public float GetMaxDistance()
	{
		return _maxDistance;
	}

	public void SetMaxAngle(float angle)
	{
		_maxAngle = angle;
	}

	public bool SeeByTag(string tag)
	{
		GameObject[] targets = GameObject.FindGameObjectsWithTag(tag);
		for (int i = 0; i < targets.Length; i++)
		{
			if (See(targets[i].transform.position))
			{
				return true;
			}
		}
		return false;
	}

	private bool See(Vector3 target)
	{
		Vector3 dir = target - transform.position;
		// Height difference is ignored for the distance and angle checks.
		dir.y = 0f;
		if (dir.magnitude > _maxDistance)
		{
			return false;
		}
		// 정면과의 각도 차
		float angle = MyUtil.GetVelocityFasterToTarget(MyUtil.Get2DAngleFromVectorXZ(transform.forward), MyUtil.Get2DAngleFromVectorXZ(dir));
		if (Mathf.Abs(angle) > _maxAngle)
		{
			return false;
		}
		RaycastHit hit;
		// The ray length is the horizontal distance. Any hit on the BGObject layer counts as
		// blocked sight.
		return !MyUtil.CheckRaycast(transform.position, target, dir.magnitude, out hit, 1 << LayerMask.NameToLayer("BGObject"));
	}
}
