using UnityEngine;

// 사격장 모드 씬 관리: 과녁 점수 표시
public class TargetRangeMgr : ModeScoreMgr
{
	public static TargetRangeMgr instance = null;

	void Awake()
	{
		instance = this;

		_scoreObject.SetActive(false);
	}
}
