/*
 * Keeps a UI Text showing the translated string and font for _textKey, reapplying both whenever
 * the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MutilLangText : MonoBehaviour {
    public int _textKey;
	// Use this for initialization
	void Start () {		
	}

    private void Awake()
    {
        _text = GetComponent<Text>();
    }

    private Text _text;

    private void OnEnable()
    {
        Reload();
    }

    public void Reload()
    {
        // A key of 0 leaves the text untouched; otherwise text and font are set only when the
        // string differs or no font is assigned.
        if(_textKey != 0 && _text != null)
        {
            if(_text.text.Equals(DataMgr.Instance._multiLangMgr.GetString(_textKey)) == false || _text.font == null)
            {
                _text.text = DataMgr.Instance._multiLangMgr.GetString(_textKey);
                _text.font = DataMgr.Instance._multiLangMgr.GetFont();
            }
        }
    }
}
