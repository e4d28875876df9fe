using UnityEngine;

// 게임 시간. Time.timeScale은 건드리지 않고, 배속과 일시정지를 따로 가진다.
public class MyTime : Singleton<MyTime>
{
	private float _timeScale = 1f;
	private bool _isPause = false;
	private float _gameTime = 0f;

	void Update()
	{
		_gameTime += GetDeltaTime(false);
	}

	public void InitMyTime()
	{
		RestMyTime();
	}

	public void RestMyTime()
	{
		_timeScale = 1f;
		_isPause = false;
		_gameTime = 0f;
	}

	// isPure: 배속을 무시한 시간. 일시정지 중에는 둘 다 0.
	public float GetDeltaTime(bool isPure)
	{
		if (_isPause)
		{
			return 0f;
		}

		if (isPure)
		{
			return Time.deltaTime;
		}

		return Time.deltaTime * _timeScale;
	}

	public float GetGameTime()
	{
		return _gameTime;
	}

	public void SetTimeScale(float scale)
	{
		_timeScale = scale;
	}

	public void SetPause(bool pause)
	{
		_isPause = pause;
	}
}
