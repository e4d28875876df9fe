/*
 * Reads tab-separated text assets from Resources into game tables. ReadTable splits a file into
 * Rows that all share one map from header name to cell position. Each Load method walks those rows
 * and copies named columns into a fresh array or dictionary that it returns through its ref
 * parameter. Row converts a cell only when asked, so an unknown column, a short line or a
 * malformed number throws while the table is loading. Tables keyed by a small integer go through
 * LoadIndexedIntTable, which sizes its array from the largest key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Resources/Data 의 테이블 로드 (탭 구분, 첫 줄은 컬럼 이름)
public static class ResourceTableData
{
	private const string _sLanguageTablePath = "Data/LanguageTable";
	private const string _sSoundListPath = "Data/SoundList";
	private const string _sTutorialPath = "Data/Tutorial";
	private const string _sAchievementPath = "Data/Achievement";
	private const string _sGameSettingPath = "Data/GameSetting";
	private const string _sLevelPath = "Data/Level";
	private const string _sPCLevelExpPath = "Data/PCLevelExp";
	private const string _sSkinPath = "Data/Skin";
	private const string _sSkillPath = "Data/Skill";
	private const string _sDefenceRankPath = "Data/DefenceRank";
	private const string _sStoryRankPath = "Data/StoryRank";
	private const string _sDefenceMobScorePath = "Data/DefenceMobScore";

	//==========================================================
	// 테이블 한 줄: 컬럼 이름으로 값을 읽는다
	private class Row
	{
		/// <summary>
		/// One dictionary is shared by all rows of a table; it maps a trimmed header name to its
		/// cell index.
		/// </summary>
		public Dictionary<string, int> _columns;
		/// <summary>
		/// Cells are not trimmed, and a line with fewer tabs than the header simply has fewer
		/// cells.
		/// </summary>
		public string[] _values;

		public string Str(string column)
		{
			// An unknown column name throws KeyNotFoundException; a column beyond the end of this
			// line throws IndexOutOfRangeException.
			return _values[_columns[column]];
		}

		public int Int(string column)
		{
			return int.Parse(Str(column), CultureInfo.InvariantCulture);
		}

		public float Float(string column)
		{
			// Invariant culture makes "1.5" parse as one and a half even on devices whose locale
			// writes decimals with a comma.
			return float.Parse(Str(column), CultureInfo.InvariantCulture);
		}

		public bool Bool(string column)
		{
			string v = Str(column);
			// Only "1" or "true" in any letter case count as true; "0", "yes" or an empty cell
			// give false.
			return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		public T Enum<T>(string column) where T : struct
		{
			// The cell must be a member name spelled exactly, since this Enum.Parse overload is
			// case-sensitive, or a number; anything else throws ArgumentException.
			return (T)System.Enum.Parse(typeof(T), Str(column));
		}
	}

	private static List<Row> ReadTable(string path)
	{
		List<Row> rows = new List<Row>();
		// If the asset is missing, the null passes through the cast and the next line throws
		// NullReferenceException.
		TextAsset textAsset = (TextAsset)Resources.Load(path);
		// Stripping \r first lets files with Windows line ends split on \n without leaving a stray
		// \r in the last cell of each line.
		string[] lines = textAsset.text.Replace("\r", "").Split('\n');

		Dictionary<string, int> columns = new Dictionary<string, int>();
		string[] header = lines[0].Split('\t');
		for (int i = 0; i < header.Length; i++)
		{
			// A header name that appears twice keeps the index of its later column.
			columns[header[i].Trim()] = i;
		}

		// Row 0 is the header. Empty lines, such as the one a trailing newline leaves after Split,
		// are skipped, but a line holding only spaces or tabs still becomes a row.
		for (int i = 1; i < lines.Length; i++)
		{
			if (lines[i].Length == 0)
				continue;

			Row row = new Row();
			row._columns = columns;
			row._values = lines[i].Split('\t');
			rows.Add(row);
		}

		return rows;
	}

	// 키 컬럼 값을 인덱스로 하는 정수 테이블
	private static void LoadIndexedIntTable(ref int[] table, string path, string keyColumn, string valueColumn)
	{
		List<Row> rows = ReadTable(path);
		int count = 0;
		for (int i = 0; i < rows.Count; i++)
		{
			// The array length is the largest key plus one. For example, keys 0, 1 and 4 give
			// length 5, and slots 2 and 3 stay 0.
			count = Math.Max(count, rows[i].Int(keyColumn) + 1);
		}

		table = new int[count];
		for (int i = 0; i < rows.Count; i++)
		{
			// A repeated key keeps the last row's value, and a negative key throws
			// IndexOutOfRangeException.
			table[rows[i].Int(keyColumn)] = rows[i].Int(valueColumn);
		}
	}

	//==========================================================
	public static void LoadLanguageTableData(ref LanguageTable[] table)
	{
		List<Row> rows = ReadTable(_sLanguageTablePath);
		// One entry is made per data row, in file order.
		table = new LanguageTable[rows.Count];
		for (int i = 0; i < rows.Count; i++)
		{
			table[i].unityCode = rows[i].Int("unityCode");
			table[i].fileNameCode = rows[i].Str("fileNameCode");
			table[i].fontName = rows[i].Str("fontName");
			table[i].languageName = rows[i].Str("languageName");
		}
	}

	/// <summary>
	/// Unlike the other loaders, which use fixed paths, this one reads whatever path the caller
	/// passes.
	/// </summary>
	public static void LoadStringTable(ref Dictionary<int, string> dic, string resourcePath)
	{
		dic = new Dictionary<int, string>();
		List<Row> rows = ReadTable(resourcePath);
		for (int i = 0; i < rows.Count; i++)
		{
			// The two characters backslash and n in a cell become a real line break. A repeated
			// key keeps the last row's text.
			dic[rows[i].Int("key")] = rows[i].Str("text").Replace("\\n", "\n");
		}
	}

	public static void LoadSoundListData(ref Dictionary<int, SoundListData> dic)
	{
		dic = new Dictionary<int, SoundListData>();
		List<Row> rows = ReadTable(_sSoundListPath);
		for (int i = 0; i < rows.Count; i++)
		{
			SoundListData data;
			data._nIndex = rows[i].Int("index");
			data._sFileName = rows[i].Str("file");
			data._bRepeat = rows[i].Bool("repeat");
			// The dictionary key comes from the id column, which is separate from the index column
			// stored in _nIndex; a repeated id overwrites the earlier row.
			dic[rows[i].Int("id")] = data;
		}
	}

	public static void LoadTutorialData(ref TutorialData[] table)
	{
		List<Row> rows = ReadTable(_sTutorialPath);
		table = new TutorialData[rows.Count];
		for (int i = 0; i < rows.Count; i++)
		{
			table[i]._eSceneType = rows[i].Enum<TutorialData.SceneType>("sceneType");
			table[i]._nLevelIdx = rows[i].Int("levelIdx");
			table[i]._eStartState = rows[i].Enum<TutorialData.StartState>("startState");
			table[i]._bGamePause = rows[i].Bool("gamePause");
			table[i]._nAniIdx = rows[i].Int("aniIdx");
			table[i]._bTouchGuide = rows[i].Bool("touchGuide");
			table[i]._eCompleteType = rows[i].Enum<TutorialData.CompleteType>("completeType");
		}
	}

	public static void LoadAcievementData(ref AchievementData[] table)
	{
		List<Row> rows = ReadTable(_sAchievementPath);
		table = new AchievementData[rows.Count];
		for (int i = 0; i < rows.Count; i++)
		{
			table[i].type = rows[i].Enum<AchievementData.AchieveType>("type");
			table[i].sID = rows[i].Str("id");
			table[i].value1 = new SInt(rows[i].Int("value1"));
			table[i].value2 = new SInt(rows[i].Int("value2"));
		}
	}

	//==========================================================
	// DataMgr 테이블
	public static void LoadGameSettingData(ref int[] table)
	{
		// The index column decides the slot, so a setting is looked up as table[index] whatever
		// its line position.
		LoadIndexedIntTable(ref table, _sGameSettingPath, "index", "value");
	}

	public static void LoadPCLevelExpData(ref int[] table)
	{
		LoadIndexedIntTable(ref table, _sPCLevelExpPath, "level", "exp");
	}

	public static void LoadDefenceRankData(ref int[] table)
	{
		// Maps each rank number to the minimum score for that rank; the story table below is read
		// the same way.
		LoadIndexedIntTable(ref table, _sDefenceRankPath, "rank", "minScore");
	}

	public static void LoadStoryRankData(ref int[] table)
	{
		LoadIndexedIntTable(ref table, _sStoryRankPath, "rank", "minScore");
	}

	public static void LoadDefenceMobScoreData(ref int[] table)
	{
		LoadIndexedIntTable(ref table, _sDefenceMobScorePath, "mobType", "score");
	}

	public static void LoadLevelData(ref DataMgr.LevelData[] table)
	{
		List<Row> rows = ReadTable(_sLevelPath);
		// Array position follows data row order, not any column, so reordering the lines in the
		// file changes which entry each position holds; the same applies to the skin and skill
		// tables.
		table = new DataMgr.LevelData[rows.Count];
		for (int i = 0; i < rows.Count; i++)
		{
			table[i].maxArrow = rows[i].Int("maxArrow");
			table[i].starArrow = rows[i].Int("starArrow");
			table[i].starSeconds = rows[i].Int("starSeconds");
			table[i].newMobIcon = rows[i].Int("newMobIcon");
			table[i].version = rows[i].Int("version");
			table[i].sceneName = rows[i].Str("sceneName");
			table[i].firstClearExp = rows[i].Int("firstClearExp");
			table[i].clearExp = rows[i].Int("clearExp");
		}
	}

	public static void LoadSkinData(ref DataMgr.SkinData[] table)
	{
		List<Row> rows = ReadTable(_sSkinPath);
		table = new DataMgr.SkinData[rows.Count];
		for (int i = 0; i < rows.Count; i++)
		{
			table[i].productId = rows[i].Str("productId");
			table[i].nameKey = rows[i].Int("nameKey");
			table[i].priceText = rows[i].Str("priceText");
			// This field is filled from the column named event.
			table[i].isEvent = rows[i].Bool("event");
			table[i].eventTextKey = rows[i].Int("eventTextKey");
			table[i].eventOpt1 = rows[i].Str("eventOpt1");
			table[i].eventOpt2 = rows[i].Str("eventOpt2");
		}
	}

	public static void LoadSkillData(ref DataMgr.SkillData[] table)
	{
		List<Row> rows = ReadTable(_sSkillPath);
		table = new DataMgr.SkillData[rows.Count];
		for (int i = 0; i < rows.Count; i++)
		{
			table[i].skillType = rows[i].Int("skillType");
			table[i].skillLevel = rows[i].Int("skillLevel");
			table[i].openLevel = rows[i].Int("openLevel");
			// The time and ratio columns go through Row.Float, so they take a dot as the decimal
			// separator.
			table[i].activeTime = rows[i].Float("activeTime");
			table[i].coolTime = rows[i].Float("coolTime");
			table[i].activeDelayTime = rows[i].Float("activeDelayTime");
			table[i].slowRatio = rows[i].Float("slowRatio");
			table[i].multiShotCount = rows[i].Int("multiShotCount");
			table[i].multiShotAngle = rows[i].Float("multiShotAngle");
			table[i].penetrateMax = rows[i].Int("penetrateMax");
			table[i].penetrateMaxSpread = rows[i].Int("penetrateMaxSpread");
		}
	}
}
