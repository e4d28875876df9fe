// 튜토리얼 한 줄 (Data/Tutorial)
public struct TutorialData
{
	public enum SceneType
	{
		MainMenu,
		InGame,
	}

	public enum StartState
	{
		Start,			// 레벨 시작 시
		TutorialEnd,	// 앞 튜토리얼이 끝난 직후 (_nLevelIdx 는 앞 튜토리얼 인덱스)
	}

	public enum CompleteType
	{
		OKButton,
		ScreenTouch,
		Control,
	}

	public SceneType	_eSceneType;
	public int			_nLevelIdx;
	public StartState	_eStartState;
	public bool			_bGamePause;
	public int			_nAniIdx;		// -1 = 없음
	public bool			_bTouchGuide;
	public CompleteType	_eCompleteType;
}
