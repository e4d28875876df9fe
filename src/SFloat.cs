// 실수 값 보관 (메모리 변조 방지용 자리; 여기서는 값을 그대로 보관한다)
public struct SFloat
{
	private float _value;

	public SFloat(float value)
	{
		_value = value;
	}

	public void SetValue(float value)
	{
		_value = value;
	}

	public float GetValue()
	{
		return _value;
	}
}
