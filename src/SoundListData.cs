// 사운드 리스트 한 줄 (Data/SoundList, 키는 사운드 ID)
public struct SoundListData
{
	public int		_nIndex;	// 클립 캐시 위치 (0 ~ 개수-1)
	public string	_sFileName;	// Resources 경로
	public bool		_bRepeat;
}
