/*
 * Records player and skill input events during a level, writes them with a header to a
 * DES-encrypted binary file per level and slot, and reads them back for playback. A separate
 * encrypted list file keeps one summary per slot, indexed as level*2 for Best and level*2+1 for
 * New. The constructor loads that list, sizes the skill-level array and moves files left in the
 * temporary cache folder into the persistent folder. Recording runs StartNewRecord, then
 * RecordData per event, then EndRecord or CancelRecord; playback runs LoadReplayData, the getters
 * and then EndReplay. Each file method opens and closes the shared stream fields itself.
 */
using UnityEngine;
using System.Collections.Generic;   // List
using System.IO;                    // 파일
using System.Security.Cryptography; // 암호화
using System.Text;                  // 문자열

public class ReplayDataMgr
{
    #region 리플레이 데이터 구조체 및 Enum
    public enum SaveType
    {
        Best,
        New,
    }

    public enum ReplayDataType
    {
        PCControl,
        SkillControl,
    }

    /// <summary>
    /// One recorded event. On disk, playTime is narrowed to a float and type and subType to one
    /// byte each, so a subType outside 0..255 does not come back the same after a save and load.
    /// </summary>
    public struct ReplayData
    {
        public double           playTime;
        public ReplayDataType   type; // PC 컨트롤인지 스킬 컨트롤인지
        public int              subType; // PC 컨틀롤일 경우 터치 시작, 포즈, 재시작... // 스킬 컨트롤일 경우 스킬의 타입
        public float            data; // subType의 Value 값
    }

    /// <summary>
    /// Header written before the events of each replay file. Its skillLevelArr is allocated once in
    /// the constructor, sized by the current skill count, and reused for every record and load.
    /// </summary>
    public struct ReplayDataHead
    {
        public int          clientVersion; // 리플 출력시에 사용하는 클래스 버전이 아닌 기록 당시의 클라이언트 버전
        public PCData       pcData; // 케릭터의 기록 당시 레벨과 경험치
        public int          skillTypeLength;
        public int[]        skillLevelArr; // 스킬의 기록 당시 레벨 정보
        public int          levelIdx; // 기록 당시 맵 레벨
        public int          skinIdx;
        public DataMgr.ClearLevelNewRecordType recordType;
        public int          starCount; // 기록 당시 별 갯수
        public int          haveArrow; // 기록 당시 남은 화살
        public int          maxArrow; // 기록 당시 지급 제공량
        public double       clearTime; // 기록 당시 클리어 시간
        public int          dataCount; // 리플 출력시에 필요한 데이터 갯수
    }

    // Replay 리스트 데이터
    public struct ReplayDataInfo
    {
        /// <summary>
        /// Set from GameVersion._nVersionCode when SetLevelReplayInfo fills the slot.
        /// </summary>
        public int          clientVersion;
        public int          starCount; // 기록 당시 별 갯수
        public int          haveArrow; // 기록 당시 남은 화살
        public int          maxArrow; // 기록 당시 지급 제공량
        public double       clearTime; // 기록 당시 클리어 시간
    }
    #endregion

    #region 멤버 변수
    /// <summary>
    /// DES takes an 8-byte key and an 8-byte IV, and every file method converts this string with
    /// ASCII for both, so it must stay 8 ASCII characters.
    /// </summary>
    static string                   m_sFileDataEncryptionKey = "KEY_HERE";  // 암호화 키 - 8byte
    /// <summary>
    /// The _b paths in the temporary cache folder are only read as sources to move into the
    /// matching persistent paths below.
    /// </summary>
    static string                   _replayDataListFileName_b = Application.temporaryCachePath + "/RPL.dat";
    /// <summary>
    /// Formatted with the level index and the SaveType number, e.g. level 3 New gives RP_3_1.dat.
    /// </summary>
    static string                   _replayDataFileNameBase_b = Application.temporaryCachePath + "/RP_{0}_{1}.dat";
    static string                   _replayDataListFileName = Application.persistentDataPath + "/RPL.dat";
    static string                   _replayDataFileNameBase = Application.persistentDataPath + "/RP_{0}_{1}.dat";

    /// <summary>
    /// Reused by both file-name getters, which clear it first; each getter returns a new string, so
    /// earlier names stay valid.
    /// </summary>
    StringBuilder                   _replayDataFileNameSB = new StringBuilder();
    /// <summary>
    /// Two slots per level: Best at levelIdx*2 and New at levelIdx*2+1.
    /// </summary>
    ReplayDataInfo[]                _replayDataInfo = null;

    /// <summary>
    /// Stream fields shared by every load and save; each method assigns them and closes them in its
    /// finally block.
    /// </summary>
    CryptoStream                    _cs;
    FileStream                      _fs;
    ReplayDataHead                  _dataHead;
    List<ReplayData>                _dataList;
    BinaryWriter                    _bw;
    BinaryReader                    _br;
    ReplayData[]                    _dataArr;
    /// <summary>
    /// True from a successful LoadReplayData until EndReplay; while it is set, StartNewRecord
    /// leaves the loaded header alone.
    /// </summary>
    bool                            _replayReady = false;
    /// <summary>
    /// Set by CancelRecord so that later RecordData calls are dropped until StartNewRecord clears
    /// it.
    /// </summary>
    bool                            _recordCancel = false;
    #endregion

    #region 생성자
    public ReplayDataMgr(int levelCount)
    {
        // Order matters: the list must be loaded before MoveBeforeFiles, which moves only slots
        // whose loaded starCount is above zero.
        InitInfoData(levelCount);
        LoadInfoFile();

        // Sized by the current skill count; LoadReplayData fills every entry of this array.
        _dataHead.skillLevelArr = new int[(int)InGameMgr.SkillType.EndIdx];

        MoveBeforeFiles();
    }
    #endregion

    #region 파일 위치 함수
    public string GetReplayDataFileName(int levelIdx, SaveType type)
    {
        _replayDataFileNameSB.Remove(0, _replayDataFileNameSB.Length);
        _replayDataFileNameSB.AppendFormat(_replayDataFileNameBase, levelIdx, (int)type);

        return _replayDataFileNameSB.ToString();
    }

    public string GetReplayDataFileName_Before(int levelIdx, SaveType type)
    {
        _replayDataFileNameSB.Remove(0, _replayDataFileNameSB.Length);
        _replayDataFileNameSB.AppendFormat(_replayDataFileNameBase_b, levelIdx, (int)type);

        return _replayDataFileNameSB.ToString();
    }
    #endregion

    #region 파일 관리
    public void InitInfoData(int levelCount)
    {
        // Example: 10 levels give 20 slots. All fields start at zero, so no slot counts as holding
        // a replay.
        _replayDataInfo = new ReplayDataInfo[levelCount * 2];
        for (int i = 0; i < _replayDataInfo.Length; i++)
        {
            _replayDataInfo[i].clientVersion = 0;
            _replayDataInfo[i].starCount = 0;
            _replayDataInfo[i].haveArrow = 0;
            _replayDataInfo[i].maxArrow = 0;
            _replayDataInfo[i].clearTime = 0;
        }
    }

    public void MoveBeforeFiles()
    {
        for (int i = 0; i < _replayDataInfo.Length; i++)
        {
            // 별 갯수가 1개 이상 있어야만 리플레이 데이터가 존재
            if (_replayDataInfo[i].starCount > 0)
            {
                SaveType type = SaveType.Best;
                // Odd slots are New and even ones Best; i / 2 recovers the level, e.g. slot 7 is
                // level 3 New.
                if (i % 2 == 1)
                {
                    type = SaveType.New;
                }

                string fileNameB = GetReplayDataFileName_Before(i / 2, type);
                if (File.Exists(fileNameB) == true)
                {
                    File.Move(fileNameB, GetReplayDataFileName(i / 2, type));
                }
            }
        }
    }

    public bool LoadInfoFile()
    {
        // A list file left in the temporary cache folder is moved into the persistent folder
        // before reading.
        if (File.Exists(_replayDataListFileName_b) == true)
        {
            File.Move(_replayDataListFileName_b, _replayDataListFileName);
        }

        if (File.Exists(_replayDataListFileName) == false)
        {
            // With no list file yet, writes the zeroed summaries so the file exists for later
            // loads, and still returns true.
            SaveInfoFile();
        }
        else
        {
            try
            {
                _fs = new FileStream(_replayDataListFileName, FileMode.Open);
                DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
                cryptic.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                cryptic.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
                _cs = new CryptoStream(_fs, cryptic.CreateDecryptor(), CryptoStreamMode.Read);
                _br = new BinaryReader(_cs);
            }
            catch (System.Exception)
            {
                return false;
            }

            try
            {
                // The count is the slot count stored at save time; entries past it keep their zero
                // values.
                int count = _br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    _replayDataInfo[i].clientVersion = _br.ReadInt32();
                    _replayDataInfo[i].starCount = _br.ReadInt32();
                    _replayDataInfo[i].haveArrow = _br.ReadInt32();
                    _replayDataInfo[i].maxArrow = _br.ReadInt32();
                    _replayDataInfo[i].clearTime = _br.ReadDouble();
                }
            }

            catch (System.Exception)
            {
                // On a read failure, entries read so far stay in memory, and finally still closes
                // the reader, crypto and file streams.
                return false;
            }
            finally
            {
                _br.Close();
                _cs.Close();
                _fs.Close();
            }
        }

        return true;
    }

    public void SaveInfoFile()
    {
        try
        {
            _fs = new FileStream(_replayDataListFileName, FileMode.Create);
            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
            cryptic.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            cryptic.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            _cs = new CryptoStream(_fs, cryptic.CreateEncryptor(), CryptoStreamMode.Write);
            _bw = new BinaryWriter(_cs);
        }
        catch (System.Exception)
        {
            // Open failures return without a signal, so callers cannot tell that the list was not
            // saved.
            return;
        }

        try
        {
            // Layout: slot count, then per slot four ints and a double, in the order LoadInfoFile
            // reads them.
            _bw.Write(_replayDataInfo.Length);
            for (int i = 0; i < _replayDataInfo.Length; i++)
            {
                _bw.Write(_replayDataInfo[i].clientVersion);
                _bw.Write(_replayDataInfo[i].starCount);
                _bw.Write(_replayDataInfo[i].haveArrow);
                _bw.Write(_replayDataInfo[i].maxArrow);
                _bw.Write(_replayDataInfo[i].clearTime);
            }
        }

        catch (System.Exception)
        {
            return;
        }
        finally
        {
            _bw.Close();
            _cs.Close();
            _fs.Close();
        }
    }

    // 레벨 정보를 리플레이 정보에 복사
    public void SetLevelReplayInfo(SaveType type)
    {
        // Same slot rule as the array: level 4 Best is slot 8 and level 4 New is slot 9.
        int idx = _dataHead.levelIdx * 2;
        if (type == SaveType.New)
        {
            idx += 1;
        }

        _replayDataInfo[idx].clientVersion = GameVersion._nVersionCode;
        _replayDataInfo[idx].starCount = _dataHead.starCount;
        _replayDataInfo[idx].haveArrow = _dataHead.haveArrow;
        _replayDataInfo[idx].maxArrow = _dataHead.maxArrow;
        _replayDataInfo[idx].clearTime = _dataHead.clearTime;
    }

    public ReplayDataInfo GetReplayDataInfoWithRealIdx(int idx)
    {
        // Maps a slot number back to a level and type, e.g. 7 to level 3 New, then goes through
        // GetReplayDataInfo.
        if (idx % 2 == 0)
        {
            return GetReplayDataInfo(idx / 2, SaveType.Best);
        }

        return GetReplayDataInfo(idx / 2, SaveType.New);
    }

    public ReplayDataInfo GetReplayDataInfo(int idx, SaveType type)
    {
        int realIdx = idx * 2;
        if (type == SaveType.New)
        {
            realIdx += 1;
        }

        return _replayDataInfo[realIdx];
    }
    #endregion

    #region 리플 기록
    public void StartNewRecord(int levelIdx)
    {
        // While a replay is loaded this does nothing, so the header read for playback is not
        // overwritten.
        if (_replayReady == false)
        {
            if (_dataList == null)
            {
                _dataList = new List<ReplayData>();
            }
            else
            {
                _dataList.Clear();
            }

            _dataHead.clientVersion = GameVersion._nVersionCode;
            _dataHead.levelIdx = levelIdx;
            _dataHead.skinIdx = DataMgr.Instance.GetSelectedSkin();

            // 현재 스킬 & pc 데이터 리플의 헤드에 저장
            _dataHead.pcData._nLevel.SetValue(DataMgr.Instance.GetPCLevel());
            _dataHead.pcData._nExp.SetValue(DataMgr.Instance.GetPCExp());
            // Fills the array allocated in the constructor; skillTypeLength records how many skill
            // levels go into the file.
            DataMgr.Instance.CopySkillLevelArr(ref _dataHead.skillLevelArr);
            _dataHead.skillTypeLength = _dataHead.skillLevelArr.Length;
            _recordCancel = false;
        }
    }

    public void RecordData(double playTime, ReplayDataType type, int subType, float data)
    {
        if (_recordCancel == false)
        {
            ReplayData replayData;
            replayData.playTime = playTime;
            replayData.type = type;
            replayData.subType = subType;
            replayData.data = data;

            // Events are kept in call order, which is the order SaveReplayFile writes them and
            // playback reads them.
            _dataList.Add(replayData);
        }
    }

    public void CancelRecord()
    {
        _recordCancel = true;
        _dataList.Clear();
    }

    /// <summary>
    /// Only the replay file is written here; the slot summary changes in memory and reaches disk
    /// only when SaveInfoFile runs.
    /// </summary>
    public void EndRecord(int starCount, int haveArrow, int maxArrow, double clearTime, DataMgr.ClearLevelNewRecordType newRecordType, SaveType type)
    {
        _dataHead.starCount = starCount;
        _dataHead.haveArrow = haveArrow;
        _dataHead.maxArrow = maxArrow;
        _dataHead.clearTime = clearTime;
        _dataHead.recordType = newRecordType;
        // Taken now, so it matches the list as written below.
        _dataHead.dataCount = _dataList.Count;

        // 리플레이 리스트에 헤드 등록
        SetLevelReplayInfo(type);

        // 파일로 기록
        SaveReplayFile(_dataHead.levelIdx, type);
    }

    private void SaveReplayFile(int levelIdx, SaveType type)
    {
        try
        {
            _fs = new FileStream(GetReplayDataFileName(levelIdx, type), FileMode.Create);
            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
            cryptic.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            cryptic.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            _cs = new CryptoStream(_fs, cryptic.CreateEncryptor(), CryptoStreamMode.Write);
            _bw = new BinaryWriter(_cs);
        }
        catch (System.Exception)
        {
            return;
        }

        try
        {
            // Header layout: version, exp, level (exp comes before level), skill count and levels,
            // then level, skin, stars, arrows, max arrows, clear time, record type and event
            // count; LoadReplayData must read them in this order.
            _bw.Write(_dataHead.clientVersion);
            _bw.Write(_dataHead.pcData._nExp.GetValue());
            _bw.Write(_dataHead.pcData._nLevel.GetValue());
            _bw.Write(_dataHead.skillTypeLength);

            for (int i = 0; i < _dataHead.skillLevelArr.Length; i++)
            {
                _bw.Write(_dataHead.skillLevelArr[i]);
            }

            _bw.Write(_dataHead.levelIdx);
            _bw.Write(_dataHead.skinIdx);
            _bw.Write(_dataHead.starCount);
            _bw.Write(_dataHead.haveArrow);
            _bw.Write(_dataHead.maxArrow);
            _bw.Write(_dataHead.clearTime);
            _bw.Write((int)_dataHead.recordType);
            _bw.Write(_dataHead.dataCount);

            for (int i = 0; i < _dataHead.dataCount; i++)
            {
                // Each event takes 10 bytes: playTime as a float, type and subType as one byte
                // each, and data as a float.
                _bw.Write((float)_dataList[i].playTime);
                _bw.Write((byte)_dataList[i].type);
                _bw.Write((byte)_dataList[i].subType);
                _bw.Write(_dataList[i].data);
            }
        }

        catch (System.Exception)
        {
            return;
        }
        finally
        {
            _bw.Close();
            _cs.Close();
            _fs.Close();
        }
    }
    #endregion

    #region 리플 출력
    public bool LoadReplayData(int levelIdx, SaveType type)
    {
        // Returns false without touching any state when the slot has no file.
        if (File.Exists(GetReplayDataFileName(levelIdx, type)) == false)
        {
            return false;
        }

        try
        {
            _fs = new FileStream(GetReplayDataFileName(levelIdx, type), FileMode.Open);
            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
            cryptic.Key = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            cryptic.IV = ASCIIEncoding.ASCII.GetBytes(m_sFileDataEncryptionKey);
            _cs = new CryptoStream(_fs, cryptic.CreateDecryptor(), CryptoStreamMode.Read);
            _br = new BinaryReader(_cs);
        }
        catch (System.Exception)
        {
            return false;
        }

        try
        {
            _dataHead.clientVersion = _br.ReadInt32();
            _dataHead.pcData._nExp.SetValue(_br.ReadInt32());
            _dataHead.pcData._nLevel.SetValue(_br.ReadInt32());
            _dataHead.skillTypeLength = _br.ReadInt32();

            // Loops over the current skill array, reading only as many values as the file recorded
            // and setting the rest to -1; e.g. 5 recorded and 7 current skills leave entries 5 and
            // 6 at -1.
            for (int i = 0; i < _dataHead.skillLevelArr.Length; i++)
            {
                if (i >= _dataHead.skillTypeLength)
                {
                    _dataHead.skillLevelArr[i] = -1;
                }
                else
                {
                    _dataHead.skillLevelArr[i] = _br.ReadInt32();
                }
            }

            _dataHead.levelIdx = _br.ReadInt32();
            _dataHead.skinIdx = _br.ReadInt32();
            _dataHead.starCount = _br.ReadInt32();
            _dataHead.haveArrow = _br.ReadInt32();
            _dataHead.maxArrow = _br.ReadInt32();
            _dataHead.clearTime = _br.ReadDouble();
            _dataHead.recordType = (DataMgr.ClearLevelNewRecordType)_br.ReadInt32();
            _dataHead.dataCount = _br.ReadInt32();

            // A new event array per load; _dataList is not used for playback.
            _dataArr = new ReplayData[_dataHead.dataCount];

            for (int i = 0; i < _dataHead.dataCount; i++)
            {
                _dataArr[i].playTime = _br.ReadSingle();
                _dataArr[i].type = (ReplayDataType)_br.ReadByte();
                _dataArr[i].subType = _br.ReadByte();
                _dataArr[i].data = _br.ReadSingle();
            }
        }

        catch (System.Exception)
        {
            return false;
        }
        finally
        {
            _br.Close();
            _cs.Close();
            _fs.Close();
        }

        // Set only after the whole file has been read; any failure returns false and leaves the
        // flag as it was.
        _replayReady = true;

        return true;
    }


    public int SkinIdx()
    {
        return _dataHead.skinIdx;
    }

    public bool NowReplaying()
    {
        return _replayReady;
    }

    public void EndReplay()
    {
        _replayReady = false;
        // Releases the event array, so GetPlayTime and GetData need another LoadReplayData after
        // this.
        _dataArr = null;
    }

    public DataMgr.ClearLevelNewRecordType GetDataNewRecordType()
    {
        return _dataHead.recordType;
    }

    public ReplayDataHead GetDataHead()
    {
        // Returns a copy of the struct, but skillLevelArr in the copy is the same array that the
        // manager keeps reusing.
        return _dataHead;
    }

    public int GetDataLenth()
    {
        return _dataHead.dataCount;
    }

    public double GetPlayTime(int dataIdx)
    {
        // Returns -1 for an index past the last event, e.g. index 12 when there are 12 events.
        if (dataIdx >= _dataArr.Length)
        {
            return -1;
        }

        return _dataArr[dataIdx].playTime;
    }

    public ReplayData GetData(int dataIdx)
    {
        if (dataIdx >= _dataArr.Length)
        {
            Debug.Log("data idx err!!");
        }

        return _dataArr[dataIdx];
    }
    #endregion
}
