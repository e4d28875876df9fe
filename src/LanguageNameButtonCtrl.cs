/*
 * Labels one language-picker button with that language's name in that language's font, and reports
 * the button's index to the main menu manager when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageNameButtonCtrl : ButtonInScrollArea
{
    public GameObject _nameObject;

    Text _nameText;

    void Awake()
    {
        
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The Text component is fetched on the first Reset and kept; the font is loaded from Resources
    /// by the name the language manager gives for this index.
    /// </summary>
    public override void Reset(int idx)
    {
        if(_nameText == null)
        {
            _nameText = _nameObject.GetComponent<Text>();
        }
        _buttonIdx = idx;
        _nameText.text = DataMgr.Instance._multiLangMgr.GetLanguageName(_buttonIdx);
        _nameText.font = (Font)Resources.Load(DataMgr.Instance._multiLangMgr.GetFontName(_buttonIdx));
    }
    public override void UpdatePositionFromScreenCenter(float offset)
    {

    }

    public void OnClick()
    {
        MainMenuMgr.instance.OnClickLanguageButton(_buttonIdx);
    }
}
