// 버전 정보 (저장 파일 버전은 파일에 기록된다)
public static class GameVersion
{
	public const int	_nGameDataFileVersion = 1;
	public const int	_nOptionDataFileVersion = 3;	// 2 = 예전 OD.dat
	public const int	_nPlayerDataFileVersion = 1;
	public const int	_nVersionCode = 1;
	public const string	_sVersion = "1.0.0";
}
