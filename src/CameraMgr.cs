/*
 * Drives three camera effects on real time, so they keep pace during slow motion: a field-of-view
 * zoom, a decaying positional shake and a scaling of the light's colour. The owner calls Update
 * each frame; SetZoom, SetShake and the light methods only set up state that Update then advances.
 * Base field of view, local position and light colour are captured in the constructor, and every
 * effect is applied relative to them.
 */
using UnityEngine;

// 카메라 연출: 줌(시야각), 흔들림, 조명 색. 손으로 Update를 불러준다. 슬로우 중에도 제 속도로 돌도록 실제 시간을 쓴다.
public class CameraMgr
{
	public enum ShakePattern
	{
		Mix,
	}

	public enum ShakeDecreaseType
	{
		Sin,
	}

	public enum ZoomPattern
	{
		Linear,
		Sin,
	}

	private Camera _camera = null;
	private Light _light = null;

	private float _baseFieldOfView = 60f;
	private Vector3 _baseLocalPosition;
	private Color _baseLightColor;

	// 줌: 0 = 기본, 0보다 크면 그 비율만큼 당겨짐.
	private MyUtil.ChangeValueWithTimeRatioInfo _zoomInfo;
	private bool _zoomSinPattern = false;
	private bool _zoomStop = false;

	// 흔들림
	private bool _isShaking = false;
	private float _shakeDuration = 0f;
	private float _shakeTime = 0f;
	private int _shakeCount = 0;
	private float _shakeAmplitude = 0f;

	// 조명 색 비율: 1 = 원래 색.
	private MyUtil.ChangeValueWithTimeRatioInfo _lightInfo;

	public CameraMgr(Camera camera, Light light)
	{
		_camera = camera;
		_light = light;

		_baseFieldOfView = _camera.fieldOfView;
		_baseLocalPosition = _camera.transform.localPosition;
		_baseLightColor = _light.color;

		_zoomInfo._currentV = 0f;
		_zoomInfo._isChanging = false;
		_lightInfo._currentV = 1f;
		_lightInfo._isChanging = false;
	}

	public void Update()
	{
		float deltaTime = Time.unscaledDeltaTime;

		// _zoomStop freezes the zoom at its current value without ending it, so a later SetZoom
		// resumes from there.
		if (_zoomInfo._isChanging && !_zoomStop)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _zoomInfo, deltaTime, _zoomSinPattern);
			// Zoom is a fraction taken off the base view: zoom 0.25 with a base of 60 gives 60 ×
			// 0.75 = 45 degrees.
			_camera.fieldOfView = _baseFieldOfView * (1f - _zoomInfo._currentV);
		}

		if (_isShaking)
		{
			_shakeTime += deltaTime;
			if (_shakeTime >= _shakeDuration)
			{
				_isShaking = false;
				// The camera is put back exactly on its base position when the shake ends, so no
				// offset is left over.
				_camera.transform.localPosition = _baseLocalPosition;
			}
			else
			{
				float ratio = _shakeTime / _shakeDuration;
				// 진폭은 사인 곡선을 따라 줄어든다.
				float power = _shakeAmplitude * Mathf.Sin((1f - ratio) * Mathf.PI * 0.5f);
				// count full horizontal cycles fit in the duration; the vertical wave below runs
				// 1.5 times as fast.
				float angle = ratio * _shakeCount * Mathf.PI * 2f;
				// Mix: 가로와 세로를 다른 주기로 섞는다.
				_camera.transform.localPosition = _baseLocalPosition + new Vector3(Mathf.Sin(angle) * power, Mathf.Sin(angle * 1.5f) * power, 0f);
			}
		}

		if (_lightInfo._isChanging)
		{
			MyUtil.UpdateValueWithTimeRatio(ref _lightInfo, deltaTime);
			float r = _lightInfo._currentV;
			// Only RGB is scaled and alpha kept, e.g. ratio 0.5 halves each channel of the base
			// colour.
			_light.color = new Color(_baseLightColor.r * r, _baseLightColor.g * r, _baseLightColor.b * r, _baseLightColor.a);
		}
	}

	// count: 시간 안에 흔들리는 횟수, amplitude: 월드 단위 폭.
	public void SetShake(float duration, int count, float amplitude, ShakePattern pattern, ShakeDecreaseType decreaseType)
	{
		_isShaking = true;
		_shakeDuration = duration;
		_shakeTime = 0f;
		_shakeCount = count;
		_shakeAmplitude = amplitude;
	}

	public void SetZoom(float duration, float zoom, ZoomPattern pattern = ZoomPattern.Linear)
	{
		_zoomStop = false;
		_zoomSinPattern = (pattern == ZoomPattern.Sin);
		// Starts from the current zoom value, so a new zoom blends from wherever the previous one
		// stopped instead of snapping.
		MyUtil.InitValueWithTimeRatio(ref _zoomInfo, _zoomInfo._currentV, zoom, duration);
	}

	// 지금 줌에서 멈춘다. 다음 SetZoom이 풀어준다.
	public void SetZoomStop(bool stop)
	{
		_zoomStop = stop;
	}

	public void SetLightColorRatio(float ratio, float duration)
	{
		MyUtil.InitValueWithTimeRatio(ref _lightInfo, _lightInfo._currentV, ratio, duration);
	}

	public void ResetLightSetting(float duration)
	{
		MyUtil.InitValueWithTimeRatio(ref _lightInfo, _lightInfo._currentV, 1f, duration);
	}
}
