// 스테이지 한 레벨의 저장 정보 (GD.dat)
public struct LevelPlayData
{
	public SInt		_nStageState;		// FileSaveData.StageState
	public SInt		_nUseArrowCount;	// 최소 사용 화살
	public SFloat	_fClearTime;		// 최단 클리어 시간(초)
	public SInt		_nStarCount;
	public SInt		_nFailCount;
	public SInt		_nCancelCount;
	public SInt		_nFailCancelCountSum;
}
