// 사운드 ID 상수
public static class SoundDefine
{
	public static class FX
	{
		public const int BUTTON_EFFECT = 4;
	}
}
