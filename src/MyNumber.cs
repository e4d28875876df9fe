using System;
using UnityEngine;
using UnityEngine.UI;

// 숫자 표시. 같은 오브젝트의 Text에 숫자(와 보조 숫자)를 찍고, 목표 숫자까지 초당 속도로 바꿔간다.
public class MyNumber : MonoBehaviour
{
	public delegate void NoticeNumberChangeEnd();

	// string.Format 형식. {0} = 숫자, {1} = 보조 숫자. 예: "{0:00}" (두 자리), "{0}.{1:00}" (초.1/100초), "{0}/{1}" (합/최대).
	public string _format = "{0}";

	private Text _text = null;

	private int _number = 0;
	private int _subNumber = 0;

	private MyUtil.ChangeValueWithSpeedInfo _changeInfo;
	private bool _isChanging = false;

	private NoticeNumberChangeEnd _noticeNumberChangeEnd = null;

	void Update()
	{
		if (_isChanging)
		{
			MyUtil.UpdateValueWithSpeed(ref _changeInfo, Time.deltaTime);

			// 아직 다음 정수에 닿지 않은 값을 보인다 (내려갈 때 올림, 올라갈 때 내림).
			if (_changeInfo._targetV < _number)
			{
				ShowNumber((int)Math.Ceiling(_changeInfo._currentV), _subNumber);
			}
			else
			{
				ShowNumber((int)Math.Floor(_changeInfo._currentV), _subNumber);
			}

			if (!_changeInfo._isChanging)
			{
				_isChanging = false;

				NoticeNumberChangeEnd notice = _noticeNumberChangeEnd;
				if (notice != null)
				{
					notice();
				}
			}
		}
	}

	public void SetNumber(int value, int subValue = 0)
	{
		_isChanging = false;
		ShowNumber(value, subValue);
	}

	public int GetNumber()
	{
		return _number;
	}

	// speed: 초당 바뀌는 양.
	public void SetChangeTargetNumber(int target, float speed)
	{
		MyUtil.InitValueWithSpeed(ref _changeInfo, _number, target, speed);
		_isChanging = true;
	}

	public bool ChangingNumber()
	{
		return _isChanging;
	}

	public void AddNoticeNumberChangeEnd(NoticeNumberChangeEnd notice)
	{
		_noticeNumberChangeEnd += notice;
	}

	private void ShowNumber(int value, int subValue)
	{
		_number = value;
		_subNumber = subValue;

		if (_text == null)
		{
			_text = GetComponent<Text>();
		}
		_text.text = string.Format(_format, value, subValue);
	}
}
