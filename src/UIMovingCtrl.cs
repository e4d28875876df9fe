/*
 * Animates a UI RectTransform between slots of a position list and a scale list. StartMove or
 * StartScale records a start and a target and arms a MyUtil.ChangeValueWithTimeRatioInfo. Update
 * advances it by Time.deltaTime and applies the result; when it stops changing, Update commits the
 * target index and calls the registered end notices. SetPosition and SetScale jump immediately and
 * cancel any run on that channel without calling notices. Moving and scaling run independently,
 * and GetState reports Moving while either is running.
 */
using UnityEngine;

// UI 오브젝트의 위치와 크기를 미리 정한 목록(인덱스) 사이에서 탄력있게 움직인다.
// 비활성 상태에서 Awake 전에 불려도 되도록, 처음 쓸 때 스스로 초기화한다.
public class UIMovingCtrl : MonoBehaviour
{
	public enum MovingState
	{
		Idle,
		Moving,
	}

	public delegate void NoticeScaleEnd();
	public delegate void NoticeMovingEnd();

	// 위치 목록 (anchoredPosition3D). 0 = 시작, 1 = 보임, 2 = 퇴장. 비어있는 칸은 처음 위치로 채운다.
	public Vector3[] _positionList = null;
	// 크기 목록 (localScale 균등). 0 = 닫힘, 1 = 열림.
	public float[] _scaleList = new float[] { 0f, 1f };
	public float _moveTime = 0.5f;
	public float _scaleTime = 0.4f;

	private bool _isInit = false;
	private RectTransform _rectTransform = null;

	private int _currentPosIdx = 0;
	private int _targetPosIdx = 0;
	private bool _isMoving = false;
	private Vector3 _moveStartPos;
	private Vector3 _moveTargetPos;
	/// <summary>
	/// This drives a 0 to 1 ratio between _moveStartPos and _moveTargetPos, not the position
	/// itself.
	/// </summary>
	private MyUtil.ChangeValueWithTimeRatioInfo _moveInfo;

	private int _currentScaleIdx = 0;
	private int _targetScaleIdx = 0;
	private bool _isScaling = false;
	/// <summary>
	/// This drives the scale value directly, from the current x scale to the target list entry.
	/// </summary>
	private MyUtil.ChangeValueWithTimeRatioInfo _scaleInfo;

	private NoticeScaleEnd _noticeScaleEnd = null;
	private NoticeMovingEnd _noticeMovingEnd = null;

	private void Init()
	{
		if (_isInit)
		{
			return;
		}
		_isInit = true;

		_rectTransform = GetComponent<RectTransform>();

		Vector3 pos = _rectTransform.anchoredPosition3D;
		// The list is padded to exactly three slots. For example, a one-entry list {(0,-500,0)}
		// keeps slot 0 and fills slots 1 and 2 with the current position; entries past the third
		// are dropped.
		Vector3[] positionList = new Vector3[3];
		for (int i = 0; i < positionList.Length; i++)
		{
			if (_positionList != null && i < _positionList.Length)
			{
				positionList[i] = _positionList[i];
			}
			else
			{
				positionList[i] = pos;
			}
		}
		_positionList = positionList;
	}

	void Update()
	{
		Init();

		if (_isMoving)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _moveInfo, Time.deltaTime);
			_rectTransform.anchoredPosition3D = _moveStartPos + (_moveTargetPos - _moveStartPos) * _moveInfo._currentV;

			if (!_moveInfo._isChanging)
			{
				_isMoving = false;
				// The index is committed only when the run ends, so GetCurrentPosition reports the
				// old slot while moving.
				_currentPosIdx = _targetPosIdx;

				// 알림 안에서 제거/새 이동을 해도 되도록 지금의 목록으로 부른다.
				NoticeMovingEnd notice = _noticeMovingEnd;
				if (notice != null)
				{
					notice();
				}
			}
		}

		if (_isScaling)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _scaleInfo, Time.deltaTime);
			ApplyScale(_scaleInfo._currentV);

			if (!_scaleInfo._isChanging)
			{
				_isScaling = false;
				_currentScaleIdx = _targetScaleIdx;

				NoticeScaleEnd notice = _noticeScaleEnd;
				if (notice != null)
				{
					notice();
				}
			}
		}
	}

	private void ApplyScale(float scale)
	{
		_rectTransform.localScale = new Vector3(scale, scale, scale);
	}

	public void SetPosition(int posIdx)
	{
		Init();
		_isMoving = false;
		_currentPosIdx = posIdx;
		_targetPosIdx = posIdx;
		// After Init the list always has three slots, so an index outside 0 to 2 throws
		// IndexOutOfRangeException.
		_rectTransform.anchoredPosition3D = _positionList[posIdx];
	}

	public void StartMove(int posIdx, float delay, float elasticRatio, float elasticTiming)
	{
		Init();
		_targetPosIdx = posIdx;
		// Starting from the on-screen position rather than a slot lets a new move take over a
		// running one without a jump.
		_moveStartPos = _rectTransform.anchoredPosition3D;
		_moveTargetPos = _positionList[posIdx];
		MyUtil.InitValueWithTimeRatio(ref _moveInfo, 0f, 1f, _moveTime, delay, elasticRatio, elasticTiming);
		_isMoving = true;
	}

	public int GetCurrentPosition()
	{
		return _currentPosIdx;
	}

	public void SetScale(int scaleIdx)
	{
		Init();
		_isScaling = false;
		_currentScaleIdx = scaleIdx;
		_targetScaleIdx = scaleIdx;
		ApplyScale(_scaleList[scaleIdx]);
	}

	public void StartScale(int scaleIdx, float delay, float elasticRatio, float elasticTiming)
	{
		Init();
		_targetScaleIdx = scaleIdx;
		// Only localScale.x is read as the start value, because ApplyScale keeps all three axes
		// equal; a new scale run can therefore also take over mid-way.
		MyUtil.InitValueWithTimeRatio(ref _scaleInfo, _rectTransform.localScale.x, _scaleList[scaleIdx], _scaleTime, delay, elasticRatio, elasticTiming);
		_isScaling = true;
	}

	public int GetCurrentScaleIdx()
	{
		return _currentScaleIdx;
	}

	public MovingState GetState()
	{
		if (_isMoving || _isScaling)
		{
			return MovingState.Moving;
		}
		return MovingState.Idle;
	}

	public void AddNoticeScaleEnd(NoticeScaleEnd notice)
	{
		_noticeScaleEnd += notice;
	}

	public void DeleteNoticeScaleEnd(NoticeScaleEnd notice)
	{
		// Removing a notice that was never added leaves the list unchanged.
		_noticeScaleEnd -= notice;
	}

	public void AddNoticeMovingEnd(NoticeMovingEnd notice)
	{
		_noticeMovingEnd += notice;
	}

	public void DeleteNoticeMovingEnd(NoticeMovingEnd notice)
	{
		_noticeMovingEnd -= notice;
	}
}
