/*
 * The flying arrow. It is spawned by PlayerCtrl.ShotArrow at the shot point and flies along its
 * spawn direction at _speed, with the bent-shot drift that PlayerCtrl.GetCurveXPos previews on the
 * aim line. NPCs and target boards count its hits, ask whether it pierces on, and make it stick
 * (HoldToCollisionPosition) or bounce back. It registers itself as a live arrow on spawn and gives
 * itself back through InGameMgr.DistroyLiveArrow when it flies out of play or its bounce ends; a
 * stuck arrow is given back by whoever holds it.
 */
using UnityEngine;

public class ArrowCtrl : MonoBehaviour
{
	enum ArrowState
	{
		Fly,
		Hold,       //박혀서 멈춤
		Bounce,     //튕겨 나감
		End         //화면 밖으로 나가서 제거 대기
	}

	//비행 속도, 휘는 화살의 가로 가속도 (PlayerCtrl.GetCurveXPos 궤적 라인과 같은 값)
	public static float _speed = 20.0f;
	public static float _curveSpeed = 8.0f;

	//이 거리를 날아가면 플레이 영역을 벗어난 것으로 보고 제거
	static float _maxDistance = 60.0f;
	static float _bounceTime = 1.0f;
	static Vector3 _gravity = new Vector3(0.0f, -9.8f, 0.0f);

	ArrowState _state = ArrowState.Fly;

	int _id;
	int _curveDir;
	int _maxPenetrateCount;
	int _penetrateCount;
	int _hitCount;

	Vector3 _startPoint;
	Vector3 _startForward;
	Vector3 _startRight;
	Vector3 _startEuler;
	float _flyDistance;

	Vector3 _bounceVelocity;
	float _bounceTimer;

	void Awake()
	{
		_startPoint = transform.position;

		InGameMgr.instance.AddLiveArrow();
	}

	void Start()
	{
		// The direction is read here, not in Awake: the spread arrows of a multi-shot are turned
		// right after they are spawned.
		_startEuler = transform.eulerAngles;
		_startForward = transform.forward;
		_startRight = new Vector3(_startForward.z, 0.0f, -_startForward.x);
		_flyDistance = 0.0f;
	}

	void Update()
	{
		float deltaTime = InGameMgr.instance.GetInGameDeltaTime();

		switch (_state)
		{
			case ArrowState.Fly:
				_flyDistance += _speed * deltaTime;

				// Forward distance d and sideways offset dir * _curveSpeed * d^2 / (4 * _speed^2), the
				// same curve as the aim line; the arrow turns along the curve's tangent.
				float curve = _curveDir * _curveSpeed / (4.0f * _speed * _speed);
				transform.position = _startPoint + _startForward * _flyDistance + _startRight * (curve * _flyDistance * _flyDistance);

				if (_curveDir != 0)
				{
					Vector3 tangent = _startForward + _startRight * (2.0f * curve * _flyDistance);
					transform.rotation = Quaternion.Euler(_startEuler.x, MyUtil.Get2DAngleFromVectorXZ(tangent), _startEuler.z);
				}

				if (_flyDistance >= _maxDistance)
				{
					_state = ArrowState.End;
					InGameMgr.instance.DistroyLiveArrow(gameObject);
				}
				break;

			case ArrowState.Bounce:
				_bounceVelocity += _gravity * deltaTime;
				transform.position += _bounceVelocity * deltaTime;

				_bounceTimer += deltaTime;
				if (_bounceTimer >= _bounceTime)
				{
					_state = ArrowState.End;
					InGameMgr.instance.DistroyLiveArrow(gameObject);
				}
				break;
		}
	}

	public void SetCurve(int dir)
	{
		_curveDir = dir;
	}

	public void SetID(int id)
	{
		_id = id;
	}

	public int GetID()
	{
		return _id;
	}

	public void SetMaxPenetrateCount(int count)
	{
		_maxPenetrateCount = count;
	}

	public void AddHitCount()
	{
		_hitCount++;
	}

	public int GetHitCount()
	{
		return _hitCount;
	}

	//관통 횟수를 하나 늘리고, 여기서 멈춰야 하면 true
	public bool IsMaxWithAddPenetrateCount()
	{
		_penetrateCount++;

		return _penetrateCount > _maxPenetrateCount;
	}

	//박혔거나 튕겨 나갔거나 제거 대기 중이면 더 이상 맞히지 않음
	public bool IsHold()
	{
		return _state != ArrowState.Fly;
	}

	public void HoldToCollisionPosition()
	{
		_state = ArrowState.Hold;
	}

	public void ChangePostionToHeadCenter(Vector3 headPosition)
	{
		transform.position = headPosition;
	}

	public void ChangePositionToTargetBox(Vector3 boardPosition, float boardYAngle)
	{
		// The arrow is moved back or forward along its flight line onto the board's face, the
		// same intersection TargetBoardCtrl scores with.
		Vector3 boardLine = MyUtil.RotateVectorYAngle(new Vector3(1, 0, 0), boardYAngle - 180.0f);
		transform.position = MyUtil.GetIntersection(_startPoint, transform.position, boardPosition, boardPosition + boardLine);
	}

	public Vector3 GetStartPoint()
	{
		return _startPoint;
	}

	public Vector3 GetCurrentPosition()
	{
		return transform.position;
	}

	public Vector3 GetForward()
	{
		return transform.forward;
	}

	//velocity < 0 : 날아온 방향으로 튕겨 나감
	public void Bounce(float velocity)
	{
		_state = ArrowState.Bounce;
		_bounceVelocity = transform.forward * velocity;
		_bounceTimer = 0.0f;
	}
}
