// 방어모드, 과녁모드 저장 정보 (GD.dat)
public struct ModePlayData
{
	public SInt _nStageState;	// FileSaveData.StageState
	public SInt _nScore;		// 최고 점수
}
