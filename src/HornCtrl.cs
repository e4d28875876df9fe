using UnityEngine;

// 큰 NPC 의 뿔 (_lookTypeEffect). 정면에서 뿔 폭 안으로 날아온 화살은 뿔이 막고 부러진다.
public class HornCtrl : MonoBehaviour
{
	public enum HornState
	{
		Normal,
		Broken,
		Dead
	}

	public GameObject _horn;
	public GameObject _brokenHorn;
	public float _forwardAngle = 60f;	// 정면으로 볼 화살 방향 허용 각
	public float _sideWidth = 0.5f;		// 뿔 중심선에서 좌우 폭
	private HornState _state = HornState.Normal;
	private int _brokenArrowID = -1;

	public HornState GetState()
	{
		return _state;
	}

	public int GetBrokenArrowID()
	{
		return _brokenArrowID;
	}

	// 화살이 뿔 정면 쪽에서 날아오는가
	public bool GetArrowInForwardHornLine(ArrowCtrl arrow)
	{
		float against = MyUtil.Get2DAngleFromVectorXZ(transform.forward) + 180f;
		float angle = MyUtil.GetVelocityFasterToTarget(against % 360f, MyUtil.Get2DAngleFromVectorXZ(arrow.GetForward()));
		return Mathf.Abs(angle) <= _forwardAngle;
	}

	// 화살의 진행선이 뿔 폭 안을 지나는가
	public bool GetArrowInSideHornLine(ArrowCtrl arrow)
	{
		Vector3 forward = arrow.GetForward();
		forward.y = 0f;
		Vector3 toHorn = transform.position - arrow.GetCurrentPosition();
		return Mathf.Abs(toHorn.x * forward.z - toHorn.z * forward.x) <= _sideWidth * forward.magnitude;
	}

	public void BreakHorn(int arrowID)
	{
		_state = HornState.Broken;
		_brokenArrowID = arrowID;
		_horn.SetActive(false);
		_brokenHorn.SetActive(true);
	}

	public void Dead()
	{
		_state = HornState.Dead;
	}

	public void Resurrection()
	{
		_state = HornState.Normal;
		_brokenArrowID = -1;
		_horn.SetActive(true);
		_brokenHorn.SetActive(false);
	}
}
