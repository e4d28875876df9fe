using UnityEngine;

// 처음 실행 때 보는 만화 씬. 들어오면 화면을 걷고, 확인(건너뛰기)을 누르면 메인 메뉴로 간다.
public class CartoonCtrl : MonoBehaviour
{
	void Start()
	{
		Fader.Instance.FadeOut(1.0f);
	}

	public void OnCheck()
	{
		SoundMgr.Instance.PlayFX(11000, 1.0f);
		Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu");
	}
}
