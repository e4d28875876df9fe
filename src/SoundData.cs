// 사운드 ID (값이 곧 사운드 리스트의 ID)
public static class SoundData
{
	public enum SEName
	{
		Explosion_01 = 11020,
	}

	public enum BGMName
	{
		InGame_Normal = 20001,
		Custom_Comba = 20002,
	}
}
