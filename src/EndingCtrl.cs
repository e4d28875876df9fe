/*
 * Awake caches _movingPanel's UIMovingCtrl and starts background music, so Start can reset the
 * panel to position 0 and begin its move. OnCheck stops the music, plays an effect and fades to
 * scMainMenu.
 */
using UnityEngine;

public class EndingCtrl : MonoBehaviour
{
    public GameObject _movingPanel;
    private UIMovingCtrl _movingPanelCtr;

    void Awake()
    {
        _movingPanelCtr = _movingPanel.GetComponent<UIMovingCtrl>();
        SoundMgr.Instance.PlayBGM(20000);
    }

    void Start()
    {
        _movingPanelCtr.SetPosition(0);
        _movingPanelCtr.StartMove(1, 0.0f, 0.0f, 0.0f);
    }

    void Update()
    {}

    public void OnCheck()
    {
        SoundMgr.Instance.StopBGM();
        SoundMgr.Instance.PlayFX(11000, 1.0f);
        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
    }
}
