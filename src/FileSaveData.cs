/*
 * Holds progress, option and player records in memory and stores each kind as its own binary file
 * under Application.persistentDataPath, encrypted with DES using one fixed string as both key and
 * IV. The constructor first moves any copies out of the temporary cache path, sizes the per-mode
 * arrays from the level counts and fills in defaults; LoadAllData then overwrites those defaults
 * from disk. The three save methods write a version int and then the fields in a fixed order, and
 * the encrypted loads read that same order back. On a version mismatch they keep the current
 * values, and when a read throws they reset to defaults and rewrite the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;
using System.Collections.Generic;

public class FileSaveData
{
    //==================================================
    public enum StageState
    {
        /// <summary>
        /// These values are stored as raw ints in the save file, so renumbering them changes how
        /// existing files are read; FindLastClearLevel looks for NoClear to find the first
        /// unfinished level.
        /// </summary>
        NoClear = 4,
        Clear   = 100,
        Error   = 101,
    };

    //==================================================

    public LevelPlayDataHeadInfo    _levelPlayDataHead;
    /// <summary>
    /// ResetGD sizes this array from _nLevelMaxCount, but LoadGameData indexes it with the level
    /// count read from the file.
    /// </summary>
    public LevelPlayData[]          _arrLevelPlayData;            // 스테이지모드

    /// <summary>
    /// Sized from the constructor's defence and target counts; saving loops over the header copies
    /// of these counts.
    /// </summary>
    public ModePlayData[]           _arrDefencePlayData;          // 방어모드
    public ModePlayData[]           _arrTargetRangePlayData;      // 과녁모드

    /// <summary>
    /// Its ASCII bytes serve as both DES key and IV in every encrypted save and load. DES takes
    /// exactly 8 bytes for each, so a string of another length makes the setup throw, and the
    /// method returns without reading or writing any data.
    /// </summary>
    private static string m_sFileDataEncryptionKey = "loktar12";

    /// <summary>
    /// Source paths that only CopyCacheToTe uses; their file names match the persistent ones below,
    /// so a move keeps the name.
    /// </summary>
    private static string _sGameDataFileName_B    = Application.temporaryCachePath + "/GD.dat";
    private static string _sOptionDataFileName_B  = Application.temporaryCachePath + "/OD.dat";
    private static string _sNewOptionDataFileName_B = Application.temporaryCachePath + "/NOD.dat";
    private static string _sPCDataFileName_B      = Application.temporaryCachePath + "/PD.dat";

    /// <summary>
    /// Live save paths, read and written by the load, save and delete methods.
    /// </summary>
    private static string _sGameDataFileName    = Application.persistentDataPath + "/GD.dat";
    private static string _sOptionDataFileName  = Application.persistentDataPath + "/OD.dat";
    private static string _sNewOptionDataFileName = Application.persistentDataPath + "/NOD.dat";
    private static string _sPCDataFileName      = Application.persistentDataPath + "/PD.dat";

    /// <summary>
    /// Option defaults; SaveOptionData writes these values when no option file exists yet.
    /// </summary>
    private bool _bgmFlag = true;
    private bool _fxFlag = true;
    private bool _shadowFlag = true;
    private bool _reviewPopupShow = false;
    private int _lastViewDefenceRank = 0;
    private int _lastViewStoryRank = 0;
    private bool _showBloodEffect = true;
    private float _joystickScale = 1.0f;
    private float _joystickSensitivity = 1.0f;
    /// <summary>
    /// Read and written only through SetValue and GetValue; ResetOD restores its default.
    /// </summary>
    private SInt _noAds;

    //=====================================
    private bool _isFirstRun = false;

    /// <summary>
    /// These must be set before ResetGD runs, because it sizes the arrays from them.
    /// </summary>
    private int _nMaxLevelCount = 0;        // 최대레벨수 스테이지모드
    private int _nMaxDefenceLevelCount = 0; // 최대레벨수 방어모드
    private int _nMaxTargetRangeLevelCount = 0; // 최대레벨수 과녁모드

    //===============================================
    public PCData          _pcData;
    /// <summary>
    /// One list per InGameMgr.SkillType below EndIdx; the player file stores each list's count
    /// followed by its items.
    /// </summary>
    public List<int>[] _skillSelectInfo;

    // 생성자
    public FileSaveData(int nMaxLevelCount, int nMaxDefenceLevelCount=1, int nMaxTargetRangeLevelCount=1)
    {
        // Runs first so the later loads see any files moved in from the cache path.
        CopyCacheToTe();

        _nMaxLevelCount = nMaxLevelCount;
        _nMaxDefenceLevelCount = nMaxDefenceLevelCount;
        _nMaxTargetRangeLevelCount = nMaxTargetRangeLevelCount;

        // Only in-memory defaults are set here and nothing touches disk, so LoadAllData has to
        // follow to pick up saved data.
        ResetGD();
        ResetPD();
        ResetOD();
    }

    /// <summary>
    /// Reallocates all three arrays, dropping their old contents, and marks every entry NoClear
    /// with zeroed stats; a last-cleared index of -1 means no level is cleared.
    /// </summary>
    private void ResetGD()
    {
        //===============================================
        _levelPlayDataHead._nLastClearLevel.SetValue(-1);       // 스테이지모드
        _levelPlayDataHead._nLevelMaxCount.SetValue(_nMaxLevelCount);
        _levelPlayDataHead._nDefenceModeLevelCount.SetValue(_nMaxDefenceLevelCount);
        _levelPlayDataHead._nTargetRangeLevelCount.SetValue(_nMaxTargetRangeLevelCount);
        // 데이타 정보
        _arrLevelPlayData = new LevelPlayData[_levelPlayDataHead._nLevelMaxCount.GetValue()];
        _arrDefencePlayData = new ModePlayData[_nMaxDefenceLevelCount];
        _arrTargetRangePlayData = new ModePlayData[_nMaxTargetRangeLevelCount];

        // 스테이지 모드
        for (int nLevel = 0; nLevel < _levelPlayDataHead._nLevelMaxCount.GetValue(); ++nLevel)
        {
            _arrLevelPlayData[nLevel]._nStageState.SetValue((int)StageState.NoClear);
            _arrLevelPlayData[nLevel]._nUseArrowCount.SetValue(0);
            _arrLevelPlayData[nLevel]._fClearTime.SetValue(0);
            _arrLevelPlayData[nLevel]._nStarCount.SetValue(0);
            _arrLevelPlayData[nLevel]._nFailCount.SetValue(0);
            _arrLevelPlayData[nLevel]._nCancelCount.SetValue(0);
            _arrLevelPlayData[nLevel]._nFailCancelCountSum.SetValue(0);
        }

        // 방어 모드
        for (int nLevel = 0; nLevel < _nMaxDefenceLevelCount; ++nLevel)
        {
            _arrDefencePlayData[nLevel]._nStageState.SetValue((int)StageState.NoClear);
            _arrDefencePlayData[nLevel]._nScore.SetValue(0);
        }

        // 과녁 모드
        for (int nLevel = 0; nLevel < _nMaxTargetRangeLevelCount; ++nLevel)
        {
            _arrTargetRangePlayData[nLevel]._nStageState.SetValue((int)StageState.NoClear);
            _arrTargetRangePlayData[nLevel]._nScore.SetValue(0);
        }
    }

    /// <summary>
    /// Level, exp and selected skin go to 0, and the unlocked skin list holds skin 0 alone.
    /// </summary>
    private void ResetPD()
    {
        _pcData._nLevel.SetValue(0);
        _pcData._nExp.SetValue(0);
        _pcData._selectedSkinIdx.SetValue(0);
        _pcData._openSkinList = new List<SInt>();
        _pcData._openSkinList.Add(new SInt(0));

		// The lists are rebuilt empty; LoadPlayerData appends to them, so they must exist before a
		// load.
		_skillSelectInfo = new List<int>[(int)InGameMgr.SkillType.EndIdx];
		for (int i = 0; i < _skillSelectInfo.Length; i++)
		{
			_skillSelectInfo[i] = new List<int>();
		}
    }

    /// <summary>
    /// Only the no-ads value is reset; the other option fields keep their current values.
    /// </summary>
    private void ResetOD()
    {
        _noAds.SetValue(333);
    }
    //==========================================================
    //==========================================================
    //==========================================================
    public bool GetIsFirstRun()
    {
        return _isFirstRun;
    }
    //==========================================================
    public void FindLastClearLevel()
    {
        // Sets the last cleared index to one less than the first NoClear level. With levels 0 to 2
        // cleared and level 3 NoClear it becomes 2, and a NoClear level 0 gives -1. If no level is
        // NoClear, the stored value is left unchanged.
        for (int i = 0; i < _levelPlayDataHead._nLevelMaxCount.GetValue(); ++i)
        {
            if (_arrLevelPlayData[i]._nStageState.GetValue() == (int)StageState.NoClear)
            {
                _levelPlayDataHead._nLastClearLevel.SetValue(i - 1);
                break;
            }
        }
    }

    /// <summary>
    /// Only ever raises the value: with 4 stored, passing 1 leaves it at 4, and passing 5 sets 5.
    /// </summary>
    public void SetLasteClearLevel(int nLevelIdx)
    {
        if (_levelPlayDataHead._nLastClearLevel.GetValue() < nLevelIdx)
        {
            _levelPlayDataHead._nLastClearLevel.SetValue(nLevelIdx);
        }
    }
    //==========================================================
    public void SaveGameDataOneLevel(int levelIdx)
    {

    }
    //==========================================================
    public void CopyCacheToTe()
    {
        // Moves rather than copies each cache file into the persistent path. All four moves share
        // one try, so a failure such as an existing destination (File.Move throws then) skips the
        // remaining moves and is only logged.
        try
        {
            if (File.Exists(_sGameDataFileName_B))
            {
                File.Move(_sGameDataFileName_B, _sGameDataFileName);
            }

            if (File.Exists(_sOptionDataFileName_B))
            {
                File.Move(_sOptionDataFileName_B, _sOptionDataFileName);
            }

            if (File.Exists(_sNewOptionDataFileName_B))
            {
                File.Move(_sNewOptionDataFileName_B, _sNewOptionDataFileName);
            }

            if (File.Exists(_sPCDataFileName_B))
            {
                File.Move(_sPCDataFileName_B, _sPCDataFileName);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n Cannot CopyCacheToTe file.");
        }
    }
    //==========================================================
    public void SaveAllGameData()
    {
        // File layout: version, last cleared index, the three counts, then seven fields per level,
        // then state and score for each defence entry and each target entry.
        BinaryWriter binWriter = null;
        FileStream writeStream = null;
        CryptoStream cryptoStream = null;

        try
        {
            // FileMode.Create truncates any existing file, so each save replaces the whole
            // previous one.
            writeStream = new FileStream(_sGameDataFileName, FileMode.Create);
            DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
            desCSP.Key = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            desCSP.IV = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            cryptoStream = new CryptoStream(writeStream, desCSP.CreateEncryptor(), CryptoStreamMode.Write);
            binWriter = new BinaryWriter(cryptoStream);
        }
        catch (Exception e)
        {
            // A failure while opening returns with no error reported and no data written.
            return;
        }

        try
        {
            //==================================================
            // 버전
            binWriter.Write(GameVersion._nGameDataFileVersion);

            // 스테이지모드
            binWriter.Write(_levelPlayDataHead._nLastClearLevel.GetValue());
            // Loops below run on these header counts, so each array must be at least as long as
            // its count.
            binWriter.Write(_levelPlayDataHead._nLevelMaxCount.GetValue());
            binWriter.Write(_levelPlayDataHead._nDefenceModeLevelCount.GetValue());
            binWriter.Write(_levelPlayDataHead._nTargetRangeLevelCount.GetValue());
            for (int nLevel = 0; nLevel < _levelPlayDataHead._nLevelMaxCount.GetValue(); ++nLevel)
            {
                binWriter.Write(_arrLevelPlayData[nLevel]._nStageState.GetValue());
                binWriter.Write(_arrLevelPlayData[nLevel]._nUseArrowCount.GetValue());
                // Clear time goes out as a double and is narrowed back to float when loaded.
                binWriter.Write((double)_arrLevelPlayData[nLevel]._fClearTime.GetValue());
                binWriter.Write(_arrLevelPlayData[nLevel]._nStarCount.GetValue());
                binWriter.Write(_arrLevelPlayData[nLevel]._nFailCount.GetValue());
                binWriter.Write(_arrLevelPlayData[nLevel]._nCancelCount.GetValue());
                binWriter.Write(_arrLevelPlayData[nLevel]._nFailCancelCountSum.GetValue());
            }

            // 방어모드
            for (int nLevel = 0; nLevel < _levelPlayDataHead._nDefenceModeLevelCount.GetValue(); ++nLevel)
            {
                binWriter.Write(_arrDefencePlayData[nLevel]._nStageState.GetValue());
                binWriter.Write(_arrDefencePlayData[nLevel]._nScore.GetValue());
            }

            // 과녁 모드
            for (int nLevel = 0; nLevel < _levelPlayDataHead._nTargetRangeLevelCount.GetValue(); ++nLevel)
            {
                binWriter.Write(_arrTargetRangePlayData[nLevel]._nStageState.GetValue());
                binWriter.Write(_arrTargetRangePlayData[nLevel]._nScore.GetValue());
            }
            //==================================================
        }
        catch (Exception e)
        {
            // If a write fails, the in-memory progress is reset to defaults.
            ResetGD();
        }

        finally
        {
            // Closing the writer also closes the crypto stream, which writes the final padded
            // block; the file cannot be decrypted without it. The later Close calls on streams
            // that are already closed do nothing.
            binWriter.Close();
            cryptoStream.Close();
            writeStream.Close();
        }
    }
    //==========================================================
    public void LoadGameData()
    {
        //====================================================
        // 파일이 없을경우 새로 생성한다
        if (File.Exists(_sGameDataFileName) == false)
        {
            // With no file present, the constructor's defaults are written out and the run is
            // flagged as the first one.
            SaveAllGameData();

            _isFirstRun = true;
        }

        //====================================================
        // 파일이 있는경우
        else
        {
            BinaryReader binReader = null;
            FileStream readStream = null;
            CryptoStream cryptoStream = null;
            try
            {
                readStream = new FileStream(_sGameDataFileName, FileMode.Open);
                DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
                desCSP.Key = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                desCSP.IV = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                cryptoStream = new CryptoStream(readStream, desCSP.CreateDecryptor(), CryptoStreamMode.Read);
                binReader = new BinaryReader(cryptoStream);
            }
            catch (Exception e)
            {
                return;
            }

			try
			{
				//==================================================
				int nVersion = binReader.ReadInt32();

				// On a different version every field keeps its current value and the file is not
				// rewritten.
				if (nVersion != GameVersion._nGameDataFileVersion)
				{
					binReader.Close();
					cryptoStream.Close();
					readStream.Close();
				}

				else
				{
					// 스테이지모드
					_levelPlayDataHead._nLastClearLevel.SetValue(binReader.ReadInt32());
					// These counts come from the file, not from the constructor. A count larger
					// than its array throws IndexOutOfRange, and the catch below then resets and
					// rewrites the data.
					int nLevelCount = binReader.ReadInt32();
					int nDefenceLevelCount = binReader.ReadInt32();
					int nTargetRangeLevelCount = binReader.ReadInt32();

					//=============================================
					for (int nLevelCnt = 0; nLevelCnt < nLevelCount; ++nLevelCnt)
					{
						_arrLevelPlayData[nLevelCnt]._nStageState.SetValue(binReader.ReadInt32());
						_arrLevelPlayData[nLevelCnt]._nUseArrowCount.SetValue(binReader.ReadInt32());
						// The reverse of the double written by SaveAllGameData.
						_arrLevelPlayData[nLevelCnt]._fClearTime.SetValue((float)binReader.ReadDouble());
						_arrLevelPlayData[nLevelCnt]._nStarCount.SetValue(binReader.ReadInt32());
						_arrLevelPlayData[nLevelCnt]._nFailCount.SetValue(binReader.ReadInt32());
						_arrLevelPlayData[nLevelCnt]._nCancelCount.SetValue(binReader.ReadInt32());
						_arrLevelPlayData[nLevelCnt]._nFailCancelCountSum.SetValue(binReader.ReadInt32());
					}

					// 방어모드
					for (int nLevelCnt = 0; nLevelCnt < nDefenceLevelCount; ++nLevelCnt)
					{
						_arrDefencePlayData[nLevelCnt]._nStageState.SetValue(binReader.ReadInt32());
						_arrDefencePlayData[nLevelCnt]._nScore.SetValue(binReader.ReadInt32());
					}

					// 과녁 모드
					for (int nLevelCnt = 0; nLevelCnt < nTargetRangeLevelCount; ++nLevelCnt)
					{
						_arrTargetRangePlayData[nLevelCnt]._nStageState.SetValue(binReader.ReadInt32());
						_arrTargetRangePlayData[nLevelCnt]._nScore.SetValue(binReader.ReadInt32());
					}
				}
				//==================================================
            }
			catch (Exception e)
			{
                // The streams are closed before SaveAllGameData reopens this path for writing,
                // which would fail while the read handle is still open.
                binReader.Close();
				cryptoStream.Close();
				readStream.Close();

                // Short or corrupt data, such as a read past the end of the stream, ends here:
                // defaults replace the file's contents on disk.
                ResetGD();
				SaveAllGameData();
			}

			finally
			{
                binReader.Close();
                cryptoStream.Close();
                readStream.Close();
			}
		}
	}
    //==========================================================
    public bool GetBGMFlag()
    {
        return _bgmFlag;
    }

    /// <summary>
    /// Setters here change memory only and need a SaveOptionData call to persist; ShowReviewPopup
    /// and ModeRankView are the two that save on their own.
    /// </summary>
    public void SetBGMFlag(bool flag)
    {
        _bgmFlag = flag;
    }

    public bool GetFXFlag()
    {
        return _fxFlag;
    }

    public void SetFXFlag(bool flag)
    {
        _fxFlag = flag;
    }

    public bool GetShadowFlag()
    {
        return _shadowFlag;
    }

    public void SetShadowFlag(bool flag)
    {
        _shadowFlag = flag;
    }

    public bool GetReviewPopupShow()
    {
        return _reviewPopupShow;
    }

    /// <summary>
    /// Records that the popup was shown and saves the options immediately.
    /// </summary>
    public void ShowReviewPopup()
    {
        _reviewPopupShow = true;

        SaveOptionData();
    }

    public int GetLastViewDefenceRank()
    {
        return _lastViewDefenceRank;
    }

    public int GetLastViewStoryRank()
    {
        return _lastViewStoryRank;
    }

    public bool GetBloodEffectFlag()
    {
        return _showBloodEffect;
    }

    public void SetBloodEffectFlag(bool flag)
    {
        _showBloodEffect = flag;
    }

    public float GetJoystickSensitivity()
    {
        return _joystickSensitivity;
    }

    public void SetJoystickSensitivity(float s)
    {
        _joystickSensitivity = s;
    }

    public float GetJoystickScale()
    {
        return _joystickScale;
    }

    public void SetJoystickScale(float s)
    {
        _joystickScale = s;
    }

    public void SetNoAds(int num)
    {
        _noAds.SetValue(num);
    }

    public int GetNoAds()
    {
        return _noAds.GetValue();
    }

    /// <summary>
    /// Stores both ranks together and saves the options immediately.
    /// </summary>
    public void ModeRankView(int defenceRank, int storyRank)
    {
        _lastViewDefenceRank = defenceRank;
        _lastViewStoryRank = storyRank;

        SaveOptionData();
    }

    /// <summary>
    /// Writes only the encrypted option file. Layout: version, four bools, two rank ints, the blood
    /// flag, scaled joystick scale and sensitivity ints, then the no-ads value.
    /// </summary>
    public void SaveOptionData()
    {
        BinaryWriter binWriter = null;
        FileStream writeStream = null;
        CryptoStream cryptoStream = null;

        try
        {
            writeStream = new FileStream(_sNewOptionDataFileName, FileMode.Create);
            DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
            desCSP.Key = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            desCSP.IV = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            cryptoStream = new CryptoStream(writeStream, desCSP.CreateEncryptor(), CryptoStreamMode.Write);
            binWriter = new BinaryWriter(cryptoStream);
        }
        catch (Exception e)
        {
            return;
        }

        try
        {
            //==================================================
            binWriter.Write(GameVersion._nOptionDataFileVersion);
            binWriter.Write(_bgmFlag);
            binWriter.Write(_fxFlag);
            binWriter.Write(_shadowFlag);
            binWriter.Write(_reviewPopupShow);
            binWriter.Write(_lastViewDefenceRank);
            binWriter.Write(_lastViewStoryRank);
            binWriter.Write(_showBloodEffect);
            // Floats are stored as scaled ints: a scale of 1.25 becomes 125 and a sensitivity of
            // 0.75 becomes 750. The cast truncates, so a scale of 1.239 saves as 123 and loads as
            // 1.23.
            binWriter.Write((int)(_joystickScale * 100.0f));
            binWriter.Write((int)(_joystickSensitivity * 1000.0f));
            binWriter.Write(_noAds.GetValue());
            //==================================================
        }
        catch
        {
            // A write failure resets only the no-ads value.
            ResetOD();
        }

        finally
        {
            binWriter.Close();
            cryptoStream.Close();
            writeStream.Close();
        }
    }

    public void ConvertOptionData() {
        int currVersion = 2;
        for(int i = currVersion; i < GameVersion._nOptionDataFileVersion; ++i) {
            if(i == 2) {
            }
        }
    }
    
    /// <summary>
    /// Reads the older unencrypted option file. Its layout has no sensitivity field and puts no-ads
    /// right after the scale, so _joystickSensitivity keeps its current value. The version is read
    /// only to move past it.
    /// </summary>
    public void LoadOptionData_v2()
    {
        BinaryReader binReader = null;
        FileStream readStream = null;

        try
        {
            readStream = new FileStream(_sOptionDataFileName, FileMode.Open);
            binReader = new BinaryReader(readStream);
        }
        catch (Exception e)
        {
            return;
        }

        try
        {
            //========================================
            // 버전
            int nVersion = binReader.ReadInt32();

            //========================================
            _bgmFlag = binReader.ReadBoolean();
            _fxFlag = binReader.ReadBoolean();
            _shadowFlag = binReader.ReadBoolean();
            _reviewPopupShow = binReader.ReadBoolean();
            _lastViewDefenceRank = binReader.ReadInt32();
            _lastViewStoryRank = binReader.ReadInt32();
            _showBloodEffect = binReader.ReadBoolean();
            _joystickScale = (float)binReader.ReadInt32();
            _joystickScale /= 100.0f;
            _noAds.SetValue(binReader.ReadInt32());
        }
        catch (Exception e)
        {
            binReader.Close();
            readStream.Close();

            // Only no-ads is reset here; fields read before the error keep their newly loaded
            // values.
            ResetOD();
        }

        finally
        {
            binReader.Close();
            readStream.Close();
        }
    }

    /// <summary>
    /// When the encrypted file is missing, any old-format file is read, deleted and re-saved in the
    /// new format. With neither file present, the defaults are saved.
    /// </summary>
    public void LoadOptionData()
    {
        if(!File.Exists(_sNewOptionDataFileName)) {
            if(File.Exists(_sOptionDataFileName)) {
                LoadOptionData_v2();
                // The old file is deleted after it is read, so this conversion happens only once.
                File.Delete(_sOptionDataFileName);
            }
            SaveOptionData();
        }

        else {
            BinaryReader binReader = null;
            FileStream readStream = null;
            CryptoStream cryptoStream = null;
            try
            {
                readStream = new FileStream(_sNewOptionDataFileName, FileMode.Open);
                DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
                desCSP.Key = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                desCSP.IV = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                cryptoStream = new CryptoStream(readStream, desCSP.CreateDecryptor(), CryptoStreamMode.Read);
                binReader = new BinaryReader(cryptoStream);
            }
            catch (Exception e)
            {
                return;
            }

            try
            {
                //========================================
                // 버전
                int nVersion = binReader.ReadInt32();

                //========================================
                if (nVersion != GameVersion._nOptionDataFileVersion)
                {
                    // On a version mismatch the options keep their current values and the file is
                    // left unchanged.
                    binReader.Close();
                    readStream.Close();
                }

                else
                {
                    //========================================
                    _bgmFlag = binReader.ReadBoolean();
                    _fxFlag = binReader.ReadBoolean();
                    _shadowFlag = binReader.ReadBoolean();
                    _reviewPopupShow = binReader.ReadBoolean();
                    _lastViewDefenceRank = binReader.ReadInt32();
                    _lastViewStoryRank = binReader.ReadInt32();
                    _showBloodEffect = binReader.ReadBoolean();
                    // Undoes SaveOptionData's scaling: 125 becomes 1.25, and below, 750 becomes
                    // 0.75.
                    _joystickScale = (float)binReader.ReadInt32();
                    _joystickScale /= 100.0f;
                    _joystickSensitivity = (float)binReader.ReadInt32();
                    _joystickSensitivity /= 1000.0f;
                    _noAds.SetValue(binReader.ReadInt32());
                }
            }
            catch (Exception e)
            {
                binReader.Close();
                cryptoStream.Close();
                readStream.Close();

                // The unreadable file is replaced with the reset options.
                ResetOD();

                SaveOptionData();
            }

            finally
            {
                binReader.Close();
                cryptoStream.Close();
                readStream.Close();
            }
        }

        
    }
    //==========================================================
	public void SavePlayerData()
	{
		// Layout: version, level, exp, selected skin, skin count and transformed skin values, then
		// for each skill type its item count followed by the items.
		BinaryWriter binWriter = null;
		FileStream writeStream = null;
        CryptoStream cryptoStream = null;

		try
		{
			writeStream = new FileStream(_sPCDataFileName, FileMode.Create);
            DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
            desCSP.Key = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            desCSP.IV = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            cryptoStream = new CryptoStream(writeStream, desCSP.CreateEncryptor(), CryptoStreamMode.Write);
            binWriter = new BinaryWriter(cryptoStream);
		}
		catch (Exception e)
		{
			return;
		}

		try
		{
			//==================================================
			binWriter.Write(GameVersion._nPlayerDataFileVersion);
			//
			binWriter.Write(_pcData._nLevel.GetValue());
			binWriter.Write(_pcData._nExp.GetValue());
			binWriter.Write(_pcData._selectedSkinIdx.GetValue());

			binWriter.Write(_pcData._openSkinList.Count);            
			// A skin value v at index i is written as v*48*(i+1)+i; skin 3 at index 1 becomes
			// 3*48*2+1 = 289, and LoadPlayerData reverses this.
			for (int skinIdx = 0; skinIdx < _pcData._openSkinList.Count; ++skinIdx)
			{
				// 암호화~
				binWriter.Write(_pcData._openSkinList[skinIdx].GetValue() * 48 * (skinIdx + 1) + skinIdx);
			}
		    
			//
			for (int i = 0; i < _skillSelectInfo.Length; i++)
			{
				// Each count goes before its items so the loader knows how many to read. The
				// number of skill types is not stored, so writer and reader both rely on
				// SkillType.EndIdx.
				binWriter.Write(_skillSelectInfo[i].Count);

				for (int j = 0; j < _skillSelectInfo[i].Count; j++)
				{
					binWriter.Write(_skillSelectInfo[i][j]);
				}
			}
			//==================================================
		}
		catch (Exception e)
		{
			// If a write fails, the in-memory player data is reset.
			ResetPD();
		}

		finally
		{
			binWriter.Close();
			cryptoStream.Close();
			writeStream.Close();
		}
	}
    //==========================================================
	public void LoadPlayerData()
	{
		//====================================================
		// 파일이 없을경우 새로 생성한다
		if (File.Exists(_sPCDataFileName) == false)
		{
				// With no file present, the ResetPD defaults are written.
				SavePlayerData();
		}

		//====================================================
		// 파일이 있는경우
		else
		{
			BinaryReader binReader = null;
			FileStream readStream = null;
            CryptoStream cryptoStream = null;
			try
			{
				readStream = new FileStream(_sPCDataFileName, FileMode.Open);

                DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
                desCSP.Key = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                desCSP.IV = Encoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                cryptoStream = new CryptoStream(readStream, desCSP.CreateDecryptor(), CryptoStreamMode.Read);

				binReader = new BinaryReader(cryptoStream);
			}
			catch (Exception e)
			{
				return;
			}

			try
			{
				//==================================================
				int nVersion = binReader.ReadInt32();

				// On a different version the player data keeps its current values and the file is
				// left unchanged.
				if (nVersion != GameVersion._nPlayerDataFileVersion)
				{
					binReader.Close();
                    cryptoStream.Close();
					readStream.Close();
				}

				else
				{
					//
					_pcData._nLevel.SetValue(binReader.ReadInt32());
					_pcData._nExp.SetValue(binReader.ReadInt32());
					_pcData._selectedSkinIdx.SetValue(binReader.ReadInt32());
					//
					int skinCnt = binReader.ReadInt32();
					// Cleared first so the default skin 0 from ResetPD does not stay alongside the
					// loaded list.
					_pcData._openSkinList.Clear();
					// Reverses the save transform: for index 1, (289 - 1) / 48 / 2 gives 3.
					for (int skinIdx = 0; skinIdx < skinCnt; ++skinIdx)
					{ 
						// 암호화 해제~
						SInt unlockSkin=new SInt((binReader.ReadInt32() - skinIdx) / 48 / (skinIdx + 1));
						_pcData._openSkinList.Add(unlockSkin);
					}
                    //
					for (int i = 0; i < _skillSelectInfo.Length; i++)
					{
						int skillCnt = binReader.ReadInt32();

						for (int j = 0; j < skillCnt; j++)
						{
							// Items are added to the lists built by ResetPD.
							_skillSelectInfo[i].Add(binReader.ReadInt32());
						}
					}
				}
				//==================================================
			}
			catch (Exception e)
			{
				// Closed before SavePlayerData reopens the same path for writing.
				binReader.Close();
				cryptoStream.Close();
				readStream.Close();

				// Reset and rewrite replace unreadable player data.
				ResetPD();

				SavePlayerData();
			}

			finally
			{
				binReader.Close();
				cryptoStream.Close();
				readStream.Close();
			}
		}
	}
    //==========================================================
    public void DeleteAllSaveFile()
    {
        // File.Delete does not throw for a missing file. The in-memory values are left as they
        // are.
        File.Delete(_sGameDataFileName);
        File.Delete(_sOptionDataFileName);
        File.Delete(_sPCDataFileName);
    }
    //==========================================================
    public void LoadAllData()
    {
        // Loads game, option and player data in that order; each creates its file from defaults
        // when it is missing.
        LoadGameData();
        LoadOptionData();
        LoadPlayerData();
    }
}
