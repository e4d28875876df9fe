// 언어 테이블 한 줄 (Data/LanguageTable)
public struct LanguageTable
{
	public int		unityCode;		// SystemLanguage 값
	public string	fileNameCode;	// Data/string_{fileNameCode}
	public string	fontName;		// Font/{fontName}
	public string	languageName;	// 언어 선택 화면에 보이는 이름
}
