/*
 * A full-screen fade driven by a queue of steps. The chaining methods enqueue steps, and Update
 * runs them one at a time in order. When a step starts, it records the current alpha. FadeIn then
 * moves _alpha toward 1, FadeOut moves it toward 0, Pause just waits, and LoadLevel dequeues
 * itself before loading the scene. All timing uses unscaled delta time, so it does not depend on
 * Time.timeScale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// 화면 전체를 덮는 페이드. FadeIn(가림) / Pause / LoadLevel / FadeOut(걷힘)을 차례로 큐에 쌓아 실행하고,
// 씬이 바뀌어도 남아서 이어간다.
public class Fader : Singleton<Fader>
{
	enum FadeStepType
	{
		FadeIn,
		FadeOut,
		Pause,
		LoadLevel,
	}

	struct FadeStep
	{
		public FadeStepType type;
		public float time;
		public string sceneName;
	}

	private Queue<FadeStep> _stepQueue = new Queue<FadeStep>();

	private float _alpha = 0f;
	private Color _color = Color.black;

	private bool _isStepStarted = false;
	private float _stepStartAlpha = 0f;
	private float _stepTime = 0f;

	public void SetColor(Color color)
	{
		_color = color;
	}

	/// <summary>
	/// Returns this so calls can chain, e.g. FadeIn(0.5f).Pause(1f).FadeOut(0.5f).
	/// </summary>
	public Fader FadeIn(float time)
	{
		return AddStep(FadeStepType.FadeIn, time, null);
	}

	public Fader FadeOut(float time)
	{
		return AddStep(FadeStepType.FadeOut, time, null);
	}

	public Fader Pause(float time)
	{
		return AddStep(FadeStepType.Pause, time, null);
	}

	public Fader LoadLevel(string sceneName)
	{
		return AddStep(FadeStepType.LoadLevel, 0f, sceneName);
	}

	private Fader AddStep(FadeStepType type, float time, string sceneName)
	{
		FadeStep step;
		step.type = type;
		step.time = time;
		step.sceneName = sceneName;
		_stepQueue.Enqueue(step);
		return this;
	}

	void Update()
	{
		if (_stepQueue.Count == 0)
		{
			return;
		}

		FadeStep step = _stepQueue.Peek();

		// Latched once per step; NextStep clears it so the following step records its own starting
		// alpha and resets the clock.
		if (!_isStepStarted)
		{
			_isStepStarted = true;
			_stepStartAlpha = _alpha;
			_stepTime = 0f;
		}

		switch (step.type)
		{
			case FadeStepType.LoadLevel:
				// 로드는 이 프레임 끝에 일어난다. 다음 단계는 새 씬에서 이어간다.
				NextStep();
				SceneManager.LoadScene(step.sceneName);
				return;
			case FadeStepType.FadeIn:
				UpdateFade(step.time, 1f);
				break;
			case FadeStepType.FadeOut:
				UpdateFade(step.time, 0f);
				break;
			case FadeStepType.Pause:
				_stepTime += Time.unscaledDeltaTime;
				if (_stepTime >= step.time)
				{
					NextStep();
				}
				break;
		}
	}

	private void UpdateFade(float time, float targetAlpha)
	{
		// 이미 목표 알파면 (예: 걷힌 화면에 또 FadeOut) 바로 끝낸다.
		if (_stepStartAlpha == targetAlpha)
		{
			_alpha = targetAlpha;
			NextStep();
			return;
		}

		_stepTime += Time.unscaledDeltaTime;
		// A time of 0 or less finishes the step on its first frame.
		if (_stepTime >= time)
		{
			_alpha = targetAlpha;
			NextStep();
		}
		else
		{
			// Linear interpolation over the full step time, even when starting from a partial
			// alpha. Example: fading from 0 to 1 over 0.5 s gives 0.5 at 0.25 s.
			_alpha = _stepStartAlpha + (targetAlpha - _stepStartAlpha) * (_stepTime / time);
		}
	}

	private void NextStep()
	{
		_stepQueue.Dequeue();
		_isStepStarted = false;
	}
}
