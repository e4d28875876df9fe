// 정수 값 보관 (메모리 변조 방지용 자리; 여기서는 값을 그대로 보관한다)
public struct SInt
{
	private int _value;

	public SInt(int value)
	{
		_value = value;
	}

	public void SetValue(int value)
	{
		_value = value;
	}

	public int GetValue()
	{
		return _value;
	}
}
