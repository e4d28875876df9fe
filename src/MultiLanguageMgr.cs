/*
 * Holds the language table, the active language's string dictionary and its font. The constructor
 * loads the table and selects a language at once, so GetString and GetFont work as soon as the
 * object exists.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

// 다국어처리
public class MultiLanguageMgr
{
    private LanguageTable[] _languageTableData;

    private Dictionary<int, string> _dicStringTable;

    private const string _keyName = "selectLang";

    private const string _sStringTableFileName = "Data/string_{0}";
    private const string _sFontFileName = "Font/{0}";

    private Font _languageFont;

    /// <summary>
    /// Starts at -1 so the first SelectLanguage call always loads, whatever index it gets.
    /// </summary>
    private int _selectedLanguage = -1;

    private StringBuilder _stringFileName = new StringBuilder();
    private StringBuilder _stringFontName = new StringBuilder();

    public MultiLanguageMgr()
    {
        ResourceTableData.LoadLanguageTableData(ref _languageTableData);
        AutoSelectLanguage();
    }

    private void AutoSelectLanguage()
    {
        if(PlayerPrefs.HasKey(_keyName))
        {
            SelectLanguage(PlayerPrefs.GetInt(_keyName));
        }
        else
        {
            // With no saved choice, the row whose unityCode matches SystemLanguage.Korean is used,
            // or row 0 if none matches.
            int unityCode = (int)SystemLanguage.Korean;

            int tableIdx = 0;
            for (int i = 0; i < _languageTableData.Length; i++)
            {
                if (_languageTableData[i].unityCode == unityCode)
                {
                    tableIdx = i;
                    break;
                }
            }

            SelectLanguage(tableIdx);
        }
    }

    public void SelectLanguage(int languageIdx)
    {
        // Reselecting the current language does nothing, so files are reloaded only on a real
        // change.
        if(languageIdx != _selectedLanguage)
        {
            _selectedLanguage = languageIdx;
            // Stored in PlayerPrefs so AutoSelectLanguage restores it on the next start.
            PlayerPrefs.SetInt(_keyName, languageIdx);

            _stringFileName.Remove(0, _stringFileName.Length);
            // Builds a Resources path of Data/string_ followed by the row's fileNameCode, clearing
            // and refilling one shared builder each time.
            _stringFileName.AppendFormat(_sStringTableFileName, _languageTableData[_selectedLanguage].fileNameCode);
            
            _stringFontName.Remove(0, _stringFontName.Length);
            _stringFontName.AppendFormat(_sFontFileName, _languageTableData[_selectedLanguage].fontName);

            ResourceTableData.LoadStringTable(ref _dicStringTable, _stringFileName.ToString());
            _languageFont = (Font)Resources.Load(_stringFontName.ToString());
        }
    }

    public int GetSelectedLanguageIdx()
    {
        return _selectedLanguage;
    }

    public string GetString(int key)
    {
        if(_dicStringTable.ContainsKey(key))
        {
            return _dicStringTable[key];
        }
        else
        {
            // A missing key returns a fixed placeholder instead of throwing.
            return "no string Data";
        }
    }

    public Font GetFont()
    {
        return _languageFont;
    }

    public string GetFontName(int tableIdx)
    {
        // Shares the builder with SelectLanguage and overwrites its content; the font already
        // loaded is not affected.
        _stringFontName.Remove(0, _stringFontName.Length);
        _stringFontName.AppendFormat(_sFontFileName, _languageTableData[tableIdx].fontName);

        return _stringFontName.ToString();
    }


    public int GetLanguageCount()
    {
        return _languageTableData.Length;
    }

    public string GetLanguageName(int tableIdx)
    {
        return _languageTableData[tableIdx].languageName;
    }

    public string GetCurrentLanguageName()
    {
        return _languageTableData[_selectedLanguage].languageName;
    }
}
