/*
 * Button that opens a language list popup and applies the chosen language. Opening and closing are
 * scale animations on the popup's UIMovingCtrl, and the popup's scroll rect stays disabled while
 * either runs. When an animation ends, NoticeSelectPopupEnd either enables scrolling (after
 * growing to scale index 1) or deactivates the popup (after shrinking to index 0). Picking a
 * language updates the label's text and font, closes the popup and has MainMenuMgr refresh its
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

// 메인 화면 언어 선택
public class SelectLanguageButtonCtrl : MonoBehaviour
{
    private bool _isInit;

    public GameObject _nameObject;
    private Text _nameText;

    public GameObject _selectPopup;
    private UIMovingCtrl _selectPopupMovingCtrl;

    private ScrollRect _selectPopupScrollRect;

    private void Awake()
    {
        _nameText = _nameObject.GetComponent<Text>();
        ButtonScrollAreaMgr selectLanBtnScrollAreaMgr = GetComponent<ButtonScrollAreaMgr>();
        // One list button per row in the language table.
        selectLanBtnScrollAreaMgr.SetButtonTotalCount(DataMgr.Instance._multiLangMgr.GetLanguageCount());

        _selectPopupMovingCtrl = _selectPopup.GetComponent<UIMovingCtrl>();
        _selectPopupMovingCtrl.AddNoticeScaleEnd(NoticeSelectPopupEnd);

        _selectPopupScrollRect = _selectPopup.GetComponent<ScrollRect>();
        // Kept off until the open animation ends, so a scroll cannot start mid-scale.
        _selectPopupScrollRect.enabled = false;

        _isInit = true;
    }
    private void Start()
    {
        SetNameString();
    }

    private void Update()
    {
        
    }

    public void SetNameString()
    {
        _nameText.text = DataMgr.Instance._multiLangMgr.GetCurrentLanguageName();
        _nameText.font = DataMgr.Instance._multiLangMgr.GetFont();
    }

    public void NoticeSelectPopupEnd()
    {
        if(_selectPopupMovingCtrl.GetCurrentScaleIdx() == 0)
        {
            _selectPopup.SetActive(false);
        }
        else
        {
            SetActiveSelectPopupScrollRect(true);
        }
    }

    public void SetActiveSelectPopupScrollRect(bool active)
    {
        if(_selectPopupScrollRect != null)
        {
            _selectPopupScrollRect.enabled = active;
        }
        
    }

    public void DeActiveSelectPopup()
    {
        _selectPopup.SetActive(false);
    }

    public void SetActiveSelectPopup(bool active)
    {
        // Calls made before Awake has cached the components are ignored.
        if(_isInit)
        {
            if (active)
            {
                SetActiveSelectPopupScrollRect(false);
                // Snaps to index 0 first so the grow always starts from nothing; the popup is then
                // activated.
                _selectPopupMovingCtrl.SetScale(0);

                _selectPopupMovingCtrl.StartScale(1, 0f, 0.1f, 0.7f);
                _selectPopup.SetActive(true);
            }
            else
            {
                SetActiveSelectPopupScrollRect(false);
                _selectPopupMovingCtrl.StartScale(0, 0f, -0.1f, 0.3f);
            }
        }
      
    }

    public void OnClick()
    {
        // Toggles on activeSelf, which stays true until the shrink animation has ended.
        SetActiveSelectPopup(!_selectPopup.activeSelf);
    }
    
    public void SelectLanguage(int idx)
    {
        if(_isInit)
        {
            DataMgr.Instance._multiLangMgr.SelectLanguage(idx);
            SetNameString();
            SetActiveSelectPopup(false);

            MainMenuMgr.instance.ResetGameInfoText();
        }
      
    }
}
