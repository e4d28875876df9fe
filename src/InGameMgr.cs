/*
 * Runs one in-game scene as a singleton MonoBehaviour. Awake picks the player skin, sizes the
 * effect pools from the scene's NPCs and reads the mode's arrow supply from DataMgr. Update then
 * drives a Ready, Play, Complete or Over, Exit state machine. During Play, each frame pairs NPCs
 * for resurrection, tests completion and game over, handles exit and restart button flags, and
 * advances the play clock that replays are driven by. Skills live in a per-type state array, and
 * ticking Concentrate changes game speed through MyTime and the BGM pitch. Other objects reach the
 * manager through the static instance and hear back through registered delegates, while Story runs
 * are recorded for replay, saved and reported to analytics and achievements.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;
using UnityEngine.Analytics;

public class InGameMgr : MonoBehaviour
{
    //내부구조체
    public enum InGameState
    {
        /// <summary>
        /// Ready lasts a single Update before it moves to Play. Complete and Over start the state
        /// timer. Update reaches Exit only through the button handlers, and nothing there leaves
        /// Exit.
        /// </summary>
        Ready = 0,
        Play,
        Complete,
        Over,
        Exit
    }

    public enum GameOverType
    {
        /// <summary>
        /// None means the run is still going. IsGameOver latches the first non-None value and stops
        /// re-checking until ContinueArrowUp or ContinueGame reset it to None.
        /// </summary>
        None = 0,
        Dead,
        EmptyArrow,
        ModeEnd
    }

    public enum SkillType
    {
        /// <summary>
        /// Each value is an index into _skillStateInfo, so the order here is the array order.
        /// </summary>
        DetailedAngle = 0,
        Penetrate,
        Concentrate,
        MultiShot,
        BentShot,

        /// <summary>
        /// Sentinel with three uses: the length of _skillStateInfo, the value of GetSkillTypeCount,
        /// and the newOpenSkill marker that CalculateExp writes when no level-up happens.
        /// </summary>
        EndIdx
    }

    public enum BentShotActiveState
    {
        /// <summary>
        /// ChangeBentShotActiveState cycles Off, Left, Right, Off. Any value other than Off turns
        /// the BentShot skill on.
        /// </summary>
        Off = 0,
        Left,
        Right
    }

    public enum InGameMode
    {
        /// <summary>
        /// Story is 0 and the other modes are negative. Awake stores the mode value itself in
        /// _currentLevel for Defence and TargetRange, so those modes pass a negative level key to
        /// DataMgr calls such as SaveCompleteLevel and GetMaxArrowCountInLevel.
        /// </summary>
        Story = 0,
        Defence = -1,
        TargetRange = -2,
    }

    public enum InGameRefreshNumberType
    {
        /// <summary>
        /// Tells NoticeRefreshNumber listeners which HUD number changed. UseArrow and
        /// RecoverArrowCount send ArrowCount; AddModeScore sends ModeScore.
        /// </summary>
        ArrowCount = 0,
        ModeScore,
    }

    public struct SkillStateInfo
    {
        /// <summary>
        /// delayEffectInfo eases game speed for Concentrate. activeTime counts down while the skill
        /// is active, and coolTime counts down while it is inactive; Concentrate can start again
        /// only when coolTime is exactly 0.
        /// </summary>
        public MyUtil.ChangeValueWithTimeRatioInfo delayEffectInfo;
        public bool active;
        public float activeTime;
        public float coolTime;
    }

    public struct PlayerLevelUpInfo
    {
        /// <summary>
        /// Awake captures the before values and CalculateExp fills the rest. newOpenSkill equals
        /// SkillType.EndIdx when the added exp does not reach the next level.
        /// </summary>
        public int beforeLevel;
        public int beforeExp;
        public int addExp;
        public int newOpenSkill;
        public bool newSelectSkill;
    }

    public struct BeforeLevelBestScore
    {
        /// <summary>
        /// The stored best arrow use and clear time of the story level, read in Awake before this
        /// run can overwrite them, so the clear UI can compare against them.
        /// </summary>
        public int useArrow;
        public float clearTime;
    }

    //init
    public InGameMode _eInGameMode = InGameMode.Story;
    /// <summary>
    /// SetInGameState changes this field and runs side effects. ContinueArrowUp and ContinueGame
    /// write Play directly and skip the Play side effects, so the replay recording and play clock
    /// are not restarted on a continue.
    /// </summary>
    private InGameState _eInGameState = InGameState.Ready;
    /// <summary>
    /// StateTimer counts this down with Time.deltaTime rather than MyTime. When it crosses zero,
    /// the Complete or Over notice fires once.
    /// </summary>
    private float _stateTimer = 0.0f;
    private const float _readyTime = 2.0f;
    /// <summary>
    /// The delays, in seconds, between entering Complete or Over and firing the matching notice to
    /// listeners.
    /// </summary>
    private const float _completeTime = 3.0f;
    private const float _overTime = 1.0f;
    private DataMgr.ClearLevelNewRecordType _newRecordType = DataMgr.ClearLevelNewRecordType.None;

    /// <summary>
    /// While true, the exit, restart and next handlers return false without clearing their button
    /// flag. A press made during the review popup is therefore acted on once this flag is cleared.
    /// </summary>
    private bool _bWitingReview = false;
    private bool _bNowPause = false;

    /// <summary>
    /// The OnClick methods set these flags, and ExitToMainMenu, RestartInGame and GoNextLevel
    /// consume them from Update. GoNextLevel is polled only in the Complete state.
    /// </summary>
    private bool _bExitButton = false;
    private bool _bRestartButton = false;
    private bool _bNextButton = false;

    private GameOverType _gameOverType = GameOverType.None;
    /// <summary>
    /// Set by SetWifeDamaged and not cleared again after Awake. In Story mode it forces
    /// GameOverType.Dead.
    /// </summary>
    private bool _wifeDamaged = false;

    //work
    private static string _analyticsFail = "LevelFail_{0}";
    /// <summary>
    /// Formats for analytics event names. {0} is filled with _currentLevel + 1, so level index 0
    /// reports as level 1.
    /// </summary>
    private static string _analyticsFirstClear = "LevelFirstClear_{0}";
    private static string _analyticsClear = "LevelClear_{0}";

    /// <summary>
    /// One entry per SkillType, indexed by (int)SkillType.
    /// </summary>
    private SkillStateInfo[] _skillStateInfo = new SkillStateInfo[(int)SkillType.EndIdx];

    /// <summary>
    /// The last speed passed to SetGameSpeedWithoutPC. Concentrate uses it as the starting value
    /// when it begins easing.
    /// </summary>
    private float _gameSpeed = 1.0f;

    private BentShotActiveState _bentShotActiveState = BentShotActiveState.Off;

    private GameObject _playerObject = null;
    private Transform _playerTr = null;
    private PlayerCtrl _playerCtrl = null;
    /// <summary>
    /// Optional. When it is null, _wifeCtrl stays null, every wife call is skipped and
    /// GetWifePosition returns Vector3.zero.
    /// </summary>
    public GameObject _wifeObject = null;
    private WifeCtrl _wifeCtrl = null;
    public GameObject _npcGroup = null;
    /// <summary>
    /// Awake fills this from _npcGroup's children in every mode except Defence, where NPCs join
    /// later through AddNPCCtrlToList. In Story mode, Start sets each NPC's ID to its list index.
    /// </summary>
    private List<NPCCtrl> _npcCtrlList = null;

    public GameObject _npcExplosionPrefab = null;
    /// <summary>
    /// Created in Awake with the counted size. The field is left null when Awake counted no
    /// matching NPCs, and the same holds for the resurrection pool.
    /// </summary>
    private MyObjectPool _npcExplosionPool = null;

    public GameObject _npcResurrectionCirclePrefab = null;
    private MyObjectPool _npcResurrectionCirclePool = null;

    public GameObject _lightObject = null;
    private Light _lightCtrl = null;

    public GameObject _playerSkinList = null;
    private PCSkinListMgr _playerSkinListMgr = null;

    [HideInInspector]
    public CameraMgr _cameraMgr = null;

    /// <summary>
    /// Arrows left to shoot. A continue can raise it above the level maximum, because
    /// ContinueArrowUp passes a negative count to UseArrow.
    /// </summary>
    private SInt _haveArrowCount = new SInt(0);
    /// <summary>
    /// Arrows currently in flight. AddLiveArrow raises it and DistroyLiveArrow lowers it, and the
    /// game-over checks wait for it to reach 0 before ending the run for lack of arrows.
    /// </summary>
    private int _liveArrowCount = 0;

    /// <summary>
    /// Grace period in seconds that WaitExplosion ticks down. While it is positive, the Story
    /// EmptyArrow game over is held back, and SetExplosionWaitTime refills it to 3.
    /// </summary>
    private float _explosionWaitTime = 3.0f;

    /// <summary>
    /// Run clock in MyTime delta time, reset when the state enters Play. Replay entries and the
    /// TargetRange time limit are compared against it.
    /// </summary>
    private SFloat _playTime = new SFloat(0.0f);

    /// <summary>
    /// Reused for analytics event names and cleared before each use.
    /// </summary>
    private StringBuilder _analyticsString = new StringBuilder();

    /// <summary>
    /// _continued holds a copy of one of these two marker values. PossibleContinue and
    /// IsUsedContinue only test it for equality with them.
    /// </summary>
    private SInt _continuePossibleID;
    private SInt _continueUsedID;

    private SInt _continued;

    /// <summary>
    /// Read in Start from the replay manager. _replayDataIdx is the next replay entry to apply.
    /// </summary>
    private bool _nowReplay = false;
    private int _replayDataIdx = 0;

    /// <summary>
    /// Holds -1 until Awake runs. After that it is the story level index, or the negative mode
    /// value in Defence and TargetRange.
    /// </summary>
    private int _currentLevel = -1;
    private BeforeLevelBestScore _beforeBestRecord;

    /// <summary>
    /// The last cleared level as read in Awake, before this run saves anything, for the clear UI.
    /// </summary>
    private int _beforeLastClearLevel;

    //deffenceMode, targetRangeMode
    private SInt _modeScore = new SInt(0);
    /// <summary>
    /// The best score before this run, read when the state enters Over.
    /// ResetModeBeforeBesetScoreContinue can overwrite it.
    /// </summary>
    private int _modeBeforBestScore = 0;
    /// <summary>
    /// Stays 0 except in TargetRange, where it is 40 seconds. IsTimeUp is therefore true at once in
    /// other modes, but only TargetRange code paths consult it.
    /// </summary>
    private float _modeTimeLimit = 0f;

    private PlayerLevelUpInfo _playerLevelUpInfo = new PlayerLevelUpInfo();

    //notice
    private NoticeGameComplete _NoticeGameComplete = null;
    private NoticeGameOver _NoticeGameOver = null;
    private NoticeRefreshNumber _NoticeRefreshNumber = null;
    private NoticePause _NoticePause = null;
    private NoticeChangeGameSpeed _NoticeChangeGameSpeed = null;
    private NoticeSkillActive _NoticeSkillActive = null;


    /// <summary>
    /// Awake assigns this, so it points at the most recently awakened InGameMgr.
    /// </summary>
    public static InGameMgr instance = null;

    public delegate void NoticeGameComplete(DataMgr.ClearLevelNewRecordType newRecordType);
    public delegate void NoticeGameOver(GameOverType gameOverType);
    public delegate void NoticeRefreshNumber(InGameRefreshNumberType numberType);
    public delegate void NoticePause(bool pause);
    public delegate void NoticeChangeGameSpeed(float speed);
    public delegate void NoticeSkillActive(SkillType skillType, bool active);

    //function
    void Awake()
    {
        instance = this;

        // _continued starts equal to the possible marker, which PossibleContinue checks.
        // UseContinue switches it to the used marker, and nothing here switches it back.
        _continuePossibleID.SetValue(315);
        _continueUsedID.SetValue(444);
        _continued.SetValue(_continuePossibleID.GetValue());

        _npcCtrlList = new List<NPCCtrl>();

        // Both objects are looked up by name. GameObject.Find returns null when the name is
        // absent, and the GetComponent call on that null would then throw.
        _cameraMgr = new CameraMgr(GameObject.Find("Main Camera").GetComponent<Camera>(), GameObject.Find("DefaultDirectionalLight").GetComponent<Light>());

        // MultiShot and Penetrate start with their saved enable flag from DataMgr. The other
        // skills start off, and every timer and easing is cleared.
        for (int i = 0; i < _skillStateInfo.Length; i++)
        {
            _skillStateInfo[i].delayEffectInfo._isChanging = false;
            SkillType skillType = (SkillType)i;

            if (skillType == SkillType.MultiShot || skillType == SkillType.Penetrate)
            {
                _skillStateInfo[i].active = DataMgr.Instance.GetSkillEnable(skillType);
            }
            else
            {
                _skillStateInfo[i].active = false;
            }
            
            _skillStateInfo[i].activeTime = 0.0f;
            _skillStateInfo[i].coolTime = 0.0f;
        }

        // Requires _playerSkinList to be assigned in the scene.
        _playerSkinListMgr = _playerSkinList.GetComponent<PCSkinListMgr>();

        _playerObject = GameObject.Find("Player");
        _playerTr = _playerObject.GetComponent<Transform>();
        _playerCtrl = _playerObject.GetComponent<PlayerCtrl>();

        {
            // A replay uses the recorded skin index so that playback matches the recording. Index
            // 0 keeps the scene's own Player object.
            int usingSkinIdx = DataMgr.Instance.GetSelectedSkin();
            if (DataMgr.Instance._replayDataMgr.NowReplaying())
            {
                usingSkinIdx = DataMgr.Instance._replayDataMgr.SkinIdx();
            }
            if (usingSkinIdx != 0)
            {
                // The new skin is created under the same parent, placed at the hide position and
                // given the original rotation and scale. It then takes over the three anchor
                // transforms, the original is deactivated, and every player field is repointed so
                // later calls reach the new player.
                GameObject newPC = GameObject.Instantiate(_playerSkinListMgr.GetInGamePCSkinPrefab(usingSkinIdx), _playerObject.transform.parent);
                newPC.transform.position = _playerCtrl._hidePosition.transform.position;
                newPC.transform.rotation = _playerTr.rotation;
                newPC.transform.localScale = _playerTr.localScale;

                PlayerCtrl newPlayer = newPC.GetComponent<PlayerCtrl>();
                newPlayer._hidePosition = _playerCtrl._hidePosition;
                newPlayer._firePosition = _playerCtrl._firePosition;
                newPlayer._outPosition = _playerCtrl._outPosition;

                _playerObject.SetActive(false);
                _playerObject = newPC;
                _playerTr = _playerObject.transform;
                _playerCtrl = newPlayer;
            }
        }
        
        _wifeDamaged = false;

        if(_wifeObject != null)
        {
            _wifeCtrl = _wifeObject.GetComponent<WifeCtrl>();
        }
        else
        {
            _wifeCtrl = null;
        }

        {
            // Defence fixes five pooled objects of each kind because its NPCs arrive after Awake.
            // Other modes count scene NPCs and register them. For example, three exploding NPCs
            // and no resurrecting ones give an explosion pool of 3 and no resurrection pool.
            NPCCtrl[] npcCtrlList = _npcGroup.GetComponentsInChildren<NPCCtrl>();
            int explotionCount = 0;
            int resurrectionCount = 0;
            if (_eInGameMode == InGameMode.Defence)
            {
                explotionCount = 5;
                resurrectionCount = 5;
            }
            else
            {
                for (int i = 0; i < npcCtrlList.Length; i++)
                {
                    _npcCtrlList.Add(npcCtrlList[i]);
                    if (npcCtrlList[i]._npcDeadEffect == NPCCtrl.NPCDeadEffect.Explosion)
                    {
                        explotionCount++;
                    }
                    if (npcCtrlList[i]._npcResponse == NPCCtrl.NPCResponse.Resurrection)
                    {
                        resurrectionCount++;
                    }
                }
            }

            if (explotionCount > 0)
            {
                _npcExplosionPool = new MyObjectPool(_npcExplosionPrefab, explotionCount, transform);
            }

            if (resurrectionCount > 0)
            {
                _npcResurrectionCirclePool = new MyObjectPool(_npcResurrectionCirclePrefab, resurrectionCount, transform);
            }
        }

        // Story reads the level, its arrow maximum and the previous best. Defence takes its arrows
        // from the game settings and starts at score 0. TargetRange gets 30 arrows and a 40 second
        // limit.
        switch(_eInGameMode)
        {
            case InGameMode.Story:
                {
                    _currentLevel = DataMgr.Instance.GetCurrentLevel();
                    _haveArrowCount.SetValue(DataMgr.Instance.GetMaxArrowCountInLevel(_currentLevel));

                    _beforeBestRecord.useArrow = DataMgr.Instance.GetUseArrow(_currentLevel);
                    _beforeBestRecord.clearTime = DataMgr.Instance.GetClearTime(_currentLevel);
                }
                break;

            case InGameMode.Defence:
                {
                    _currentLevel = (int)InGameMode.Defence;
                    _haveArrowCount.SetValue(DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.DefenceArrowCount));

                    _modeScore.SetValue(0);
                }
                break;

            case InGameMode.TargetRange:
                {
                    _currentLevel = (int)InGameMode.TargetRange;
                    _haveArrowCount.SetValue(30);

                    _modeTimeLimit = 40.0f;
                }
                break;
        }

        _liveArrowCount = 0;

        // Level and exp before this run, kept for the level-up display after CalculateExp.
        _playerLevelUpInfo.beforeLevel = DataMgr.Instance.GetPCLevel();
        _playerLevelUpInfo.beforeExp = DataMgr.Instance.GetPCExp();
        _playerLevelUpInfo.addExp = 0;

        _lightCtrl = _lightObject.GetComponent<Light>();

        // Read before any save this run makes, so the clear UI can tell whether this clear
        // advanced the player's progress.
        _beforeLastClearLevel = DataMgr.Instance.GetLastClearLevel();
        _stateTimer = 0;
	}
	
    void Start()
    {
        // Replay state is fixed here for the whole scene, and a replay restarts from entry 0.
        _nowReplay = DataMgr.Instance._replayDataMgr.NowReplaying();
        if (_nowReplay)
        {
            _replayDataIdx = 0;
        }
        if (_eInGameMode == InGameMode.Story)
        {
            // In Story mode each NPC's ID becomes its list index, so IDs recorded in a replay
            // match the same NPCs on playback as long as the scene order is unchanged.
            for(int i =0; i<_npcCtrlList.Count; i++)
            {
                _npcCtrlList[i].SetID(i);
            }
        }

        SetShadowOption();
        SetWaitingReviewPopup(false);
        MyTime.Instance.RestMyTime();

        _playTime.SetValue(0.0f);

        // Counts every scene start, including restarts and replays.
        DataMgr.Instance.AddInGamePlayCount();

        PlayBGM();
    }

    /// <summary>
    /// True only while no continue has been used and a rewarded ad reports ready.
    /// </summary>
    public bool PossibleContinue()
    {
        if(_continued.GetValue() == _continuePossibleID.GetValue() && PluginMgr.Instance.RewardAdsReady())
        {
            return true;
        }
        
        return false;
    }

    public bool IsUsedContinue()
    {
        if (_continued.GetValue() == _continueUsedID.GetValue())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// One-way switch. After it runs, PossibleContinue stays false and IsUsedContinue stays true
    /// for this scene.
    /// </summary>
    public void UseContinue()
    {
        _continued.SetValue(_continueUsedID.GetValue());
    }

    /// <summary>
    /// When the shadow flag is off, the light casts no shadows and each character's under-shadow is
    /// switched on in its place. When the flag is on, the light uses hard shadows and the
    /// under-shadows are hidden. It can be called again after the option changes.
    /// </summary>
    public void SetShadowOption()
    {
        if(!DataMgr.Instance.GetShadowFlag())
        {
            _lightCtrl.shadows = LightShadows.None;
            _playerCtrl.SetActiveUnderShadow(true);
            for (int i = 0; i < _npcCtrlList.Count; i++)
            {
                _npcCtrlList[i].SetActiveUnderShadow(true);
            }
            if(_wifeCtrl != null)
            {
                _wifeCtrl.SetActiveUnderShadow(true);
            }
            
        }
        else
        {
            _lightCtrl.shadows = LightShadows.Hard;
            _playerCtrl.SetActiveUnderShadow(false);
            for (int i = 0; i < _npcCtrlList.Count; i++)
            {
                _npcCtrlList[i].SetActiveUnderShadow(false);
            }
            if (_wifeCtrl != null)
            {
                _wifeCtrl.SetActiveUnderShadow(false);
            }
        }
    }

    public void SetWifeDamaged()
    {
        _wifeDamaged = true;
    }

    /// <summary>
    /// Pops a pooled explosion, places and activates it, shakes the camera and plays the sound.
    /// Defence uses a lighter shake (0.5 and 0.02 against 1.0 and 0.05). The object goes back to
    /// the pool through PushExplosionObject.
    /// </summary>
    public void CreatExplosion(Vector3 position)
    {
        GameObject newExplsion = _npcExplosionPool.PopObject();

        newExplsion.transform.position = position;
        newExplsion.SetActive(true);

        if (_eInGameMode == InGameMode.Defence)
        {
            _cameraMgr.SetShake(0.5f, 20, 0.02f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        }
        else
        {
            _cameraMgr.SetShake(1.0f, 20, 0.05f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        }
        
        SoundMgr.Instance.PlayFX((int)SoundData.SEName.Explosion_01, 1f);
    }

    public void PushExplosionObject(GameObject obj)
    {
        _npcExplosionPool.PushObject(obj);
    }

    /// <summary>
    /// Refills the EmptyArrow grace period to 3 seconds, so a fresh explosion delays that game over
    /// again.
    /// </summary>
    public void SetExplosionWaitTime()
    {
        _explosionWaitTime = 3.0f;
    }

    /// <summary>
    /// Keeps x and z but sets y to 0.1 so the circle sits just above the floor. The caller must
    /// hand the object back through EndResurrection.
    /// </summary>
    public GameObject CreateResurrection(Vector3 position)
    {
        GameObject newResurrectionCircle = _npcResurrectionCirclePool.PopObject();

        newResurrectionCircle.transform.position = new Vector3(position.x, 0.1f, position.z);
        newResurrectionCircle.SetActive(true);

        return newResurrectionCircle;
    }

    public void EndResurrection(GameObject obj)
    {
        _npcResurrectionCirclePool.PushObject(obj);
    }

    public bool NowReplay()
    {
        return _nowReplay;
    }

    /// <summary>
    /// Counts NPCs that have a dead ID other than -1. A matching ID counts toward both
    /// achievements, while the same ID divided by 100 counts only toward one shot. For deadID 1203,
    /// an NPC with 1203 counts both, one with 1207 counts one shot, and one with 1303 counts
    /// neither.
    /// </summary>
    public void CheckNPCDeadID(int deadID)
    {
        int checkOneArrow = 0;
        int checkOneShot = 0;
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if(_npcCtrlList[i].GetDeadID() != -1)
            {
                if (_npcCtrlList[i].GetDeadID() == deadID)
                {
                    checkOneArrow++;
                    checkOneShot++;
                }
                else if(_npcCtrlList[i].GetDeadID()/100 == deadID/100)
                {
                    checkOneShot++;
                }
                
            }
        }

        if (checkOneShot > 0)
        {
            MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_OneShot, checkOneShot);
        }
        if (checkOneArrow > 0)
        {
            MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_OneArrow, checkOneArrow);
        }
    }

    /// <summary>
    /// Add and Remove let NPCs created or destroyed after Awake take part in the list-wide loops,
    /// such as pause, game completion and explosions.
    /// </summary>
    public void AddNPCCtrlToList(NPCCtrl npcCtrl)
    {
        _npcCtrlList.Add(npcCtrl);
    }

    public void RemoveNPCCtrlInList(NPCCtrl npcCtrl)
    {
        _npcCtrlList.Remove(npcCtrl);
    }

    /// <summary>
    /// Negative values subtract. The refresh notice fires only for a nonzero change, and it needs a
    /// registered listener.
    /// </summary>
    public void AddModeScore(int addScore)
    {
        _modeScore.SetValue(_modeScore.GetValue() + addScore);
        if (addScore != 0)
        {
            _NoticeRefreshNumber(InGameRefreshNumberType.ModeScore);
        }
    }

    public void AddNoticePause(NoticePause func)
    {
        _NoticePause += func;
    }

    public void DeleteNoticePause(NoticePause func)
    {
        _NoticePause -= func;
    }

    public int GetModeScore()
    {
        return _modeScore.GetValue();
    }

    /// <summary>
    /// Replaces the baseline that the UI compares the new score against.
    /// </summary>
    public void ResetModeBeforeBesetScoreContinue(int score)
    {
        _modeBeforBestScore = score;
    }

    public int GetModeBeforeBestScore()
    {
        return _modeBeforBestScore;
    }

    /// <summary>
    /// The last story level (equal to GetMaxLevel) and every non-Story mode play Custom_Comba.
    /// Other story levels play InGame_Normal.
    /// </summary>
    public void PlayBGM()
    {
        if (_eInGameMode == InGameMode.Story)
        {
            if (_currentLevel == DataMgr.Instance.GetMaxLevel())
            {
                SoundMgr.Instance.PlayBGM((int)SoundData.BGMName.Custom_Comba);
            }
            else
            {
                SoundMgr.Instance.PlayBGM((int)SoundData.BGMName.InGame_Normal);
            }
        }
        else
        {
            SoundMgr.Instance.PlayBGM((int)SoundData.BGMName.Custom_Comba);
        }
    }

    /////////////////////////////////////////////////////////////////////////////////////////pause
    public bool GetPause()
    {
        return _bNowPause;
    }

    //////////////////////////////////////////////////////////////////game
    public bool NowDefenceMode()
    {
        if (_eInGameMode == InGameMode.Defence)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Skill timers and easing use the isPure variant. WaitExplosion and the play clock use the
    /// default variant.
    /// </summary>
    public float GetInGameDeltaTime(bool isPure = false)
    {
        if(isPure)
        {
            return MyTime.Instance.GetDeltaTime(true);
        }

        return MyTime.Instance.GetDeltaTime(false);
    }

    public static int GetSkillTypeCount()
    {
        return (int)SkillType.EndIdx;
    }

    ///////////////////////////////////////// skill - performance
    public BentShotActiveState GetBentShotActiveState()
    {
        return _bentShotActiveState;
    }

    /// <summary>
    /// Each step goes through SetBentShotActiveState, so the change is both recorded and applied.
    /// </summary>
    public BentShotActiveState ChangeBentShotActiveState()
    {
        switch (_bentShotActiveState)
        {
            case BentShotActiveState.Off:
                SetBentShotActiveState(BentShotActiveState.Left);
                break;

            case BentShotActiveState.Left:
                SetBentShotActiveState(BentShotActiveState.Right);
                break;

            case BentShotActiveState.Right:
                SetBentShotActiveState(BentShotActiveState.Off);
                break;
        }

        return _bentShotActiveState;
    }

    /// <summary>
    /// A live Story run records the new direction with the current play time before applying it.
    /// ActiveSkill skips recording BentShot, so each change is stored once, with its direction.
    /// </summary>
    public void SetBentShotActiveState(BentShotActiveState state)
    {
        if(!NowReplay() && _eInGameMode == InGameMode.Story)//p-replay
        {
            DataMgr.Instance._replayDataMgr.RecordData(GetPlayTime(), ReplayDataMgr.ReplayDataType.SkillControl, (int)SkillType.BentShot, (int)state);
        }

        _bentShotActiveState = state;
        if (state == BentShotActiveState.Off)
        {
            ActiveSkill(SkillType.BentShot, false);
        }
        else
        {
            ActiveSkill(SkillType.BentShot, true);
        }
    }

    public bool GetSkillActive(SkillType type)
    {
        return _skillStateInfo[(int)type].active;
    }

    public void AddNoticeSkillActive(NoticeSkillActive func)
    {
        _NoticeSkillActive += func;
    }

    /// <summary>
    /// In a live Story run the change is recorded for replay and no skill notice is sent. During a
    /// replay or in other modes, listeners are notified instead. The record or notice happens
    /// before the cooldown check below, which can still refuse to start Concentrate.
    /// </summary>
    public void ActiveSkill(SkillType type, bool active)
    {
        int index = (int)type;

        if (!NowReplay() && _eInGameMode == InGameMode.Story)//p-replay
        {
            if (type != SkillType.BentShot)
            {
                DataMgr.Instance._replayDataMgr.RecordData(GetPlayTime(), ReplayDataMgr.ReplayDataType.SkillControl, index, (active ? 1 : 0));
            }
        }
        else
        {
            _NoticeSkillActive(type, active);
        }

        switch (type)
        {
            case SkillType.DetailedAngle:
                _skillStateInfo[index].active = active;
                _playerCtrl.SetDetailedAngle(active);
                break;
            case SkillType.Penetrate:
                _skillStateInfo[index].active = active;
                break;
            case SkillType.Concentrate:
                // Concentrate starts only with coolTime exactly 0. It then fills activeTime, eases
                // game speed from the current value to the slow ratio over the delay time, zooms
                // in and dims the light to 0.4.
                if (active)
                {
                    if (_skillStateInfo[index].coolTime == 0.0f)
                    {
                        _skillStateInfo[index].active = active;
                        _skillStateInfo[index].activeTime = DataMgr.Instance.GetSkillActiveTime(type);

                        MyUtil.InitValueWithTimeRatio(ref _skillStateInfo[index].delayEffectInfo, GetGameSpeed(), DataMgr.Instance.GetSkillConcentrateSlowRatio(), DataMgr.Instance.GetSkillActiveDelayTime(type));

                        _cameraMgr.SetZoom(DataMgr.Instance.GetSkillActiveDelayTime(type), 0.1f, CameraMgr.ZoomPattern.Sin);

                        _cameraMgr.SetLightColorRatio(0.4f, DataMgr.Instance.GetSkillActiveDelayTime(type));
                    }
                }
                else
                {
                    _skillStateInfo[index].active = active;
                    // The cooldown is scaled by the fraction of active time used. With 5 seconds
                    // active, 2 seconds left and a 10 second cool time, ratio = 1 - 2/5 = 0.6,
                    // giving a 6 second cooldown.
                    float ratio = 1.0f - _skillStateInfo[index].activeTime/DataMgr.Instance.GetSkillActiveTime(type);
                    _skillStateInfo[index].coolTime = DataMgr.Instance.GetSkillCoolTime(type) * ratio;

                    // Eases game speed back toward 1.0. UpdateSkillState keeps advancing this
                    // easing after the skill is inactive, so the return to normal speed plays out.
                    MyUtil.InitValueWithTimeRatio(ref _skillStateInfo[index].delayEffectInfo, GetGameSpeed(), 1.0f, DataMgr.Instance.GetSkillActiveDelayTime(type));

                    _cameraMgr.ResetLightSetting(DataMgr.Instance.GetSkillActiveDelayTime(type));
                    _cameraMgr.SetZoom(DataMgr.Instance.GetSkillActiveDelayTime(type), 0.0f, CameraMgr.ZoomPattern.Sin);
                }
                break;
            case SkillType.MultiShot:
                _skillStateInfo[index].active = active;
                break;
            case SkillType.BentShot:
                _skillStateInfo[index].active = active;
                _playerCtrl.SetTrajectoryLineCurve(active);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// While the skill is active, the result is the remaining fraction, from 1 down to 0. While
    /// inactive, it is the recovered fraction: a 10 second cool time with 4 seconds left gives 1 -
    /// 4/10 = 0.6.
    /// </summary>
    public float GetSkillGaugeRatio(SkillType skillType)
    {
        int skillIdx = (int)skillType;
        if (_skillStateInfo[skillIdx].active)
        {
            return _skillStateInfo[skillIdx].activeTime / DataMgr.Instance.GetSkillActiveTime(skillType);
        }
        else
        {
            return 1.0f - _skillStateInfo[skillIdx].coolTime / DataMgr.Instance.GetSkillCoolTime(skillType);
        }
    }

    /// <summary>
    /// Update calls this each unpaused frame. Only Concentrate has per-frame behaviour: it advances
    /// the speed easing and applies it, counts activeTime down, and ends itself through
    /// ActiveSkill. Cooldowns of inactive skills count down with the same isPure delta.
    /// </summary>
    public void UpdateSkillState()
    {
        for (int i = 0; i < _skillStateInfo.Length; i++)
        {
            SkillType skillType = (SkillType)i;

            if (_skillStateInfo[i].active)
            {
                switch (skillType)
                {
                    case SkillType.DetailedAngle:
                        break;
                    case SkillType.Penetrate:
                        break;
                    case SkillType.Concentrate:
                        if (_skillStateInfo[i].delayEffectInfo._isChanging)
                        {
                            MyUtil.UpdateValueWithTimeRatio(ref _skillStateInfo[i].delayEffectInfo, GetInGameDeltaTime(true));

                            SetGameSpeedWithoutPC(_skillStateInfo[i].delayEffectInfo._currentV);
                        }

                        // activeTime is clamped to 0 before ActiveSkill(false), so the ratio there
                        // is 1 - 0/total = 1 and the full cool time applies when the skill runs
                        // out on its own.
                        _skillStateInfo[i].activeTime -= GetInGameDeltaTime(true);
                        if (_skillStateInfo[i].activeTime < 0.0f)
                        {
                            _skillStateInfo[i].activeTime = 0.0f;

                            ActiveSkill(skillType, false);
                        }
                        break;
                    case SkillType.MultiShot:
                        break;
                    case SkillType.BentShot:
                        break;

                    default:
                        break;
                }
            }
            else
            {
                if(_skillStateInfo[i].coolTime > 0.0f)
                {
                    _skillStateInfo[i].coolTime -= GetInGameDeltaTime(true);
                    // Clamped to exactly 0, because ActiveSkill starts Concentrate only when
                    // coolTime equals 0.
                    if (_skillStateInfo[i].coolTime < 0.0f)
                    {
                        _skillStateInfo[i].coolTime = 0.0f;
                    }
                }

                switch (skillType)
                {
                    case SkillType.DetailedAngle:
                        break;
                    case SkillType.Penetrate:
                        break;
                    case SkillType.Concentrate:
                        if (_skillStateInfo[i].delayEffectInfo._isChanging)
                        {
                            MyUtil.UpdateValueWithTimeRatio(ref _skillStateInfo[i].delayEffectInfo, GetInGameDeltaTime(true));

                            SetGameSpeedWithoutPC(_skillStateInfo[i].delayEffectInfo._currentV);
                        }
                        break;
                    case SkillType.MultiShot:
                        break;
                    case SkillType.BentShot:
                        break;

                    default:
                        break;
                }
            }
        }
    }

    ////////////////////////////////////////////////////////////////////////////////gamespeed
    public float GetGameSpeed()
    {
        return _gameSpeed;
    }

    /// <summary>
    /// BGM pitch follows speed linearly: speed 0.5 gives 0.7 + 0.15 = 0.85, and speed 1 gives 1.0.
    /// MyTime's time scale is set to the same value.
    /// </summary>
    public void SetGameSpeedWithoutPC(float speed)
    {
        _gameSpeed = speed;
        SoundMgr.Instance.SetBGMPitch((0.7f+0.3f*speed));
        MyTime.Instance.SetTimeScale(speed);

        if (_NoticeChangeGameSpeed != null)
        {
            _NoticeChangeGameSpeed(speed);
        }
    }

    /// <summary>
    /// Pauses or resumes MyTime, the player, every NPC in the list and the wife, then tells pause
    /// listeners. While paused, Update skips the camera, skills, state timer and all Play-state
    /// logic.
    /// </summary>
    public void SetPause(bool pause)
    {
        _bNowPause = pause;
        MyTime.Instance.SetPause(pause);
        if (pause)
        {
            _playerCtrl.Pause();

            for(int i = 0; i < _npcCtrlList.Count; i++)
            {
                _npcCtrlList[i].Pause();
            }

            if(_wifeCtrl != null)
            {
                _wifeCtrl.Pause();
            }
        }
        else
        {
            _playerCtrl.Resume();

            for (int i = 0; i < _npcCtrlList.Count; i++)
            {
                _npcCtrlList[i].Resume();
            }

            if (_wifeCtrl != null)
            {
                _wifeCtrl.Resume();
            }
        }

        if (_NoticePause != null)
        {
            _NoticePause(pause);
        }
    }

    public void AddNoticeGameComplete(NoticeGameComplete func)
    {
        _NoticeGameComplete += func;
    }

    public void AddNoticeGameOver(NoticeGameOver func)
    {
        _NoticeGameOver += func;
    }

    public void AddNoticeRefreshNumber(NoticeRefreshNumber func)
    {
        _NoticeRefreshNumber += func;
    }

    public void AddNoticeChangeGameSpeed(NoticeChangeGameSpeed func)
    {
        _NoticeChangeGameSpeed += func;
    }

    public void DeleteNoticeChangeGameSpeed(NoticeChangeGameSpeed func)
    {
        _NoticeChangeGameSpeed -= func;
    }

    /// <summary>
    /// Returns true once a scene change has started, and Update then moves to Exit. A Story clear
    /// fades in white to the ending on the last level, or to the main menu otherwise. Leaving
    /// mid-run turns the tutorial off and fades in black. Defence and TargetRange save on Over
    /// before fading in white.
    /// </summary>
    bool ExitToMainMenu()
    {
        if (_bExitButton)
        {
            if (GetWaitingReviewPopup())
            {
                return false;
            }

            _bExitButton = false;

            switch (_eInGameMode)
            {
                case InGameMode.Story:
                    if (_eInGameState == InGameState.Complete)
                    {
                        
                        Fader.Instance.SetColor(Color.white);
                        if (_currentLevel == DataMgr.Instance.GetMaxLevel())
                        {
                            Fader.Instance.FadeIn(1.0f).LoadLevel("scEnding").FadeOut(1.0f);
                        }
                        else
                        {
                            Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                        }
                    }
                    else
                    {
                        TutorialMgr.Instance.OffTutorial(false);

                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }
                    // A replay is ended whenever a Story scene is left through this button,
                    // whether or not the level was cleared.
                    if (_nowReplay)
                    {
                        DataMgr.Instance._replayDataMgr.EndReplay();
                    }
                    break;

                case InGameMode.Defence:
                    if (_eInGameState == InGameState.Over)
                    {

                        DataMgr.Instance.SaveCompleteLevel(_currentLevel);

                        Fader.Instance.SetColor(Color.white);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }
                    else
                    {
                        TutorialMgr.Instance.OffTutorial(false);

                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }
                    break;

                case InGameMode.TargetRange:
                    if (_eInGameState == InGameState.Over)
                    {
                        DataMgr.Instance.SaveCompleteLevel(_currentLevel);

                        Fader.Instance.SetColor(Color.white);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }
                    else
                    {
                        TutorialMgr.Instance.OffTutorial(false);

                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel("scMainMenu").FadeOut(1.0f);
                    }
                    break;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Reloads the current scene. Story gets its scene name from DataMgr, and the other modes save
    /// through SaveCompleteLevel and load their fixed scene. Only the fade colour depends on
    /// whether the Story level was cleared.
    /// </summary>
    bool RestartInGame()
    {
        if (_bRestartButton)
        {
            if (GetWaitingReviewPopup())
            {
                return false;
            }

            _bRestartButton = false;

            switch (_eInGameMode)
            {
                case InGameMode.Story:
                    if (_eInGameState == InGameState.Complete)
                    {
                        TutorialMgr.Instance.OffTutorial(false);

                        Fader.Instance.SetColor(Color.white);
                        Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());

                    }
                    else
                    {
                        TutorialMgr.Instance.OffTutorial(false);

                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());
                    }
                    break;

                case InGameMode.Defence:
                    {
                        DataMgr.Instance.SaveCompleteLevel(_currentLevel);
                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr._defenceSceneName);
                    }
                    break;

                case InGameMode.TargetRange:
                    {
                        DataMgr.Instance.SaveCompleteLevel(_currentLevel);
                        Fader.Instance.SetColor(Color.black);
                        Fader.Instance.FadeIn(1.0f).LoadLevel(DataMgr._targetRangeSceneName);
                    }
                    break;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Consumes the next flag in any mode but only acts in Story. When SetCurrentLevelNext returns
    /// false, there is no next level and the ending scene loads instead.
    /// </summary>
    bool GoNextLevel()
    {
        if (_bNextButton)
        {
            if (GetWaitingReviewPopup())
            {
                return false;
            }

            _bNextButton = false;

            if (_eInGameMode == InGameMode.Story)
            {
                Fader.Instance.SetColor(Color.white);
                if (DataMgr.Instance.SetCurrentLevelNext())
                {
                    Fader.Instance.Pause(2.0f).FadeIn(1.0f).LoadLevel(DataMgr.Instance.GetInGameSceneName());
                }
                else
                {
                    Fader.Instance.FadeIn(1.0f).LoadLevel("scEnding").FadeOut(1.0f);
                }

                if (_nowReplay)
                {
                    DataMgr.Instance._replayDataMgr.EndReplay();
                }
            }


            return true;
        }

        return false;
    }

    /// <summary>
    /// Input is allowed only in Play. In TargetRange it is also blocked once the clock reaches the
    /// time limit, even before arrows in flight land.
    /// </summary>
    public bool PossiblePCControl()
    {
        if (GetInGameState() != InGameState.Play)
        {
            return false;
        }
        else if (_eInGameMode == InGameMode.TargetRange && _playTime.GetValue() >= _modeTimeLimit)
        {
            return false;
        }

        return true;
    }

    ////////////////////////////////////////////////// for clear ui
    public int BeforeLastClearLevel()
    {
        return _beforeLastClearLevel;
    }

    public BeforeLevelBestScore GetBeforeBestRecord()
    {
        return _beforeBestRecord;
    }

    public PlayerLevelUpInfo GetLevelUpInfo()
    {
        return _playerLevelUpInfo;
    }

    /// <summary>
    /// Story gives the first-clear amount while the level state is still NoClear. The other modes
    /// use level 0 without the first-clear amount. The check is strictly greater: with a threshold
    /// of 100, 80 + 20 = 100 is no level-up, while 80 + 21 is, and only the next level's unlocks
    /// are looked up.
    /// </summary>
    public void CalculateExp()
    {
        switch (_eInGameMode)
        {
            case InGameMode.Story:
                if (DataMgr.Instance.GetLevelClearState(_currentLevel) == FileSaveData.StageState.NoClear)
                {
                    _playerLevelUpInfo.addExp = DataMgr.Instance.GetGameClearExp(_eInGameMode, _currentLevel, true);
                }
                else
                {
                    _playerLevelUpInfo.addExp = DataMgr.Instance.GetGameClearExp(_eInGameMode, _currentLevel, false);
                }
                break;
            case InGameMode.Defence:
            case InGameMode.TargetRange:
                _playerLevelUpInfo.addExp = DataMgr.Instance.GetGameClearExp(_eInGameMode, 0, false);
                break;
        }

        DataMgr.Instance.AddExp(_playerLevelUpInfo.addExp);
        float levelupExp = DataMgr.Instance.GetLevelUpExpWithLevel(_playerLevelUpInfo.beforeLevel); 

        if (_playerLevelUpInfo.beforeExp + _playerLevelUpInfo.addExp > levelupExp)
        {
            _playerLevelUpInfo.newOpenSkill = DataMgr.Instance.GetOpenSkillInClearLevel(_playerLevelUpInfo.beforeLevel + 1);
            _playerLevelUpInfo.newSelectSkill = DataMgr.Instance.GetSelectSkillInClearLevel(_playerLevelUpInfo.beforeLevel + 1);
        }
        else
        {
            _playerLevelUpInfo.newOpenSkill = (int)SkillType.EndIdx;
            _playerLevelUpInfo.newSelectSkill = false;
        }
    }

    /////////////////////////////////////////////////////////////////////////////////arrow
    public void SyncPCArrow()
    {
        _playerCtrl.HandOnArrow();
    }

    /// <summary>
    /// Resumes play without the SetInGameState side effects, clears the game-over latch and adds
    /// ContinueArrowCount arrows through a negative UseArrow, which also refreshes the HUD. The
    /// player's hand is then synced with an arrow.
    /// </summary>
    public void ContinueArrowUp()
    {
        _eInGameState = InGameState.Play;
        _gameOverType = GameOverType.None;

        UseArrow(-DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.ContinueArrowCount));

        SyncPCArrow();
    }

    /// <summary>
    /// Resumes play after a death without adding arrows, clears the latch and calls
    /// OffRecoverImmotal on the player.
    /// </summary>
    public void ContinueGame()
    {
        _eInGameState = InGameState.Play;
        _gameOverType = GameOverType.None;
        _playerCtrl.OffRecoverImmotal();
    }

    //////////////////////////////////////////////////////////////state
    public void SetInGameState(InGameState state)
    {
        // Side effects run only when the state really changes. _eInGameState is assigned after the
        // switch, so inside it the field still holds the old state, which the Exit case relies on.
        if (state != _eInGameState)
        {
            switch (state)
            {
                case InGameState.Ready:
                    break;

                // Story starts a fresh replay recording. The clock resets in every mode, so play
                // time counts from this moment.
                case InGameState.Play:
                    if(_eInGameMode == InGameMode.Story)
                    {
                        DataMgr.Instance._replayDataMgr.StartNewRecord(_currentLevel);
                    }
                    _playTime.SetValue(0.0f);
                    break;

                case InGameState.Complete:
                    if (!_nowReplay && _eInGameMode == InGameMode.Story)
                    {
                        // Continue arrows are added back because ContinueArrowUp raised the arrows
                        // on hand. With max 10, one continue of 3 and 4 left at the end, 10 - 4 +
                        // 3 = 9 arrows count as used.
                        int addArrowCount = 0;
                        if(IsUsedContinue())
                        {
                            addArrowCount += DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.ContinueArrowCount);
                        }

                        _newRecordType = DataMgr.Instance.SetClearLevelData(_currentLevel, GetMaxArrowCount() - GetHaveArrowCount() + addArrowCount, _playTime.GetValue());
                        DataMgr.Instance.CheckSkillLevel();

                        int starCount = 1 + DataMgr.Instance.GetStageAddStarCount(GetCurrentLevel(), GetMaxArrowCount() - GetHaveArrowCount() + addArrowCount, GetPlayTime());
                        // A run that used a continue saves neither replay, although its clear data
                        // above is still stored. A new record also saves the best replay and posts
                        // the total score to the leaderboard.
                        if(!IsUsedContinue())
                        {
                            DataMgr.Instance._replayDataMgr.EndRecord(starCount, GetHaveArrowCount(), GetMaxArrowCount(), GetPlayTime(), _newRecordType, ReplayDataMgr.SaveType.New);
                            if (_newRecordType != DataMgr.ClearLevelNewRecordType.None)
                            {
                                DataMgr.Instance._replayDataMgr.EndRecord(starCount, GetHaveArrowCount(), GetMaxArrowCount(), GetPlayTime(), _newRecordType, ReplayDataMgr.SaveType.Best);
                                MyGameCenterMgr.Instance.RecordLeaderBoard("YOUR_TOTAL_SCORE_LEADERBOARD_ID", DataMgr.Instance.GetTotalScore(0));//p-achieve
                            }
                            DataMgr.Instance._replayDataMgr.SaveInfoFile();
                        }
                    }
                    else
                    {
                        // During a replay, or in other modes, the record type comes from the
                        // replay data instead of being computed here.
                        _newRecordType = DataMgr.Instance._replayDataMgr.GetDataNewRecordType();
                    }
                    SetStateTimer(_completeTime);

                    _cameraMgr.SetZoom(1.0f, 0.0f, CameraMgr.ZoomPattern.Sin);

                    TutorialMgr.Instance.OffTutorial(false);
                    break;

                // Story cancels the live recording. Defence and TargetRange read the previous best
                // before storing the new score, so the UI can compare the two, and Defence also
                // posts to the leaderboard.
                case InGameState.Over:
                    switch (_eInGameMode)
                    {
                        case InGameMode.Story:
                            if (!_nowReplay)
                            {
                                DataMgr.Instance._replayDataMgr.CancelRecord();
                            }
                            break;

                        case InGameMode.Defence:
                            _modeBeforBestScore = DataMgr.Instance.GetDefenceLevelScore(0);
                            _newRecordType = DataMgr.Instance.SetDefenceLevelBestScore(0, _modeScore.GetValue());
                            MyGameCenterMgr.Instance.RecordLeaderBoard("YOUR_DEFENCE_SCORE_LEADERBOARD_ID", DataMgr.Instance.GetDefenceLevelScore(0));//p-achieve
                            break;
                        case InGameMode.TargetRange:
                            _modeBeforBestScore = DataMgr.Instance.GetTargetRangeScore(0);
                            _newRecordType = DataMgr.Instance.SetTargetRangeLevelBestScore(0, _modeScore.GetValue());
                            break;
                    }

                    SetStateTimer(_overTime);

                    TutorialMgr.Instance.OffTutorial(false);
                    break;

                // When leaving after a clear, the player walks out. Exiting from Play or Over has
                // no exit animation here.
                case InGameState.Exit:
                    if(_eInGameState == InGameState.Complete)
                    {
                        //pc exit
                        _playerCtrl.GoOut();
                    }
                    break;
            }

            _eInGameState = state;
        }
    }

    public InGameState GetInGameState()
    {
        return _eInGameState;
    }

    void SetStateTimer(float time)
    {
        _stateTimer = time;
    }

    /// <summary>
    /// Fires once per timer. After the switch runs, _stateTimer is at or below 0 and the outer
    /// check stays false until SetStateTimer is called again.
    /// </summary>
    void StateTimer()
    {
        if (_stateTimer > 0)
        {
            _stateTimer -= Time.deltaTime;

            if (_stateTimer <= 0)
            {
                switch (_eInGameState)
                {
                    case InGameState.Ready:
                        break;
                    case InGameState.Play:
                        break;

                    case InGameState.Complete:

                        if (_eInGameMode == InGameMode.Story)
                        {
                            if (!_nowReplay)
                            {
                                int failCount = DataMgr.Instance.GetFailCount(_currentLevel);
                                int cancelCount = DataMgr.Instance.GetCancelCount(_currentLevel);
                                // Computed the same way as in SetInGameState, including the
                                // continue arrows, so the stars and analytics agree with the saved
                                // clear data.
                                int useArrow = GetMaxArrowCount() - GetHaveArrowCount();
                                if (IsUsedContinue())
                                {
                                    useArrow += DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.ContinueArrowCount);
                                }

                                float playTime = _playTime.GetValue();
                                int starCount = 1 + DataMgr.Instance.GetStageAddStarCount(GetCurrentLevel(), useArrow, GetPlayTime());

                                DataMgr.Instance.ResetFailCancelSum(_currentLevel);
                                DataMgr.Instance.SaveCompleteLevel(_currentLevel);
                                DataMgr.Instance.SavePlayerData();

                                // The arrow achievement is given the count without continue
                                // arrows, unlike the analytics value above. The time achievement
                                // gets the play time rounded up, so 12.1 seconds reports as 13.
                                MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.LevelClear_Arrow, _currentLevel, GetMaxArrowCount() - GetHaveArrowCount());//p-achieve
                                MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.LevelClear_Time, _currentLevel, (int)Math.Ceiling(_playTime.GetValue()));//p-achieve

                                RequestCompleteData(failCount, cancelCount, useArrow, playTime, starCount);
                            }
                        }

                        // Sent in every mode and for replays too, after the saves and analytics
                        // above.
                        _NoticeGameComplete(_newRecordType);
                        break;

                    case InGameState.Over:
                        // IsGameOver returns the latched type here, because nothing clears it
                        // between Over and this moment.
                        _NoticeGameOver(IsGameOver());
                        break;

                    case InGameState.Exit:
                        break;
                }
            }
        }
    }

    ///////////////////////////////////////////////////
    void UpdateReplay()
    {
        // Applies every recorded entry whose time has been reached, possibly several in one frame.
        // The loop stops at the first entry in the future or at one whose time is negative.
        while (DataMgr.Instance._replayDataMgr.GetPlayTime(_replayDataIdx) >= 0 
            && DataMgr.Instance._replayDataMgr.GetPlayTime(_replayDataIdx) <= _playTime.GetValue())
        {
            var replayData = DataMgr.Instance._replayDataMgr.GetData(_replayDataIdx);

            switch(replayData.type)
            {
                case ReplayDataMgr.ReplayDataType.PCControl:
                    {
                        _playerCtrl.ShotController((PlayerCtrl.PlayerControlType)replayData.subType, replayData.data);
                    }
                    break;

                case ReplayDataMgr.ReplayDataType.SkillControl:
                    {
                        // BentShot entries carry the direction state in data. Other skill entries
                        // store 1 for on and 0 for off, matching ActiveSkill's recording.
                        if (replayData.subType == (int)InGameMgr.SkillType.BentShot)
                        {
                            SetBentShotActiveState((BentShotActiveState)replayData.data);
                        }
                        else
                        {
                            ActiveSkill((SkillType)replayData.subType, (replayData.data == 1.0f ? true : false));
                        }
                    }
                    break;
            }
         

            _replayDataIdx++;
        }
    }

    /// <summary>
    /// Sends the first-clear event when this clear set a New record and the plain clear event
    /// otherwise, with the same fields in both. Exceptions from the analytics call are swallowed.
    /// The finally block resets the level's fail and cancel counts only when the send returned Ok.
    /// </summary>
    void RequestCompleteData(int failCount, int cancelCont, int useArrow, float playTime, int starCount)
    {
        AnalyticsResult result = AnalyticsResult.NotInitialized;
        try
        {
            _analyticsString.Remove(0, _analyticsString.Length);
            if (_newRecordType == DataMgr.ClearLevelNewRecordType.New)
            {
                _analyticsString.AppendFormat(InGameMgr._analyticsFirstClear, _currentLevel + 1);
                result = Analytics.CustomEvent(_analyticsString.ToString(), new Dictionary<string, object>
                {
                    {"version", DataMgr.Instance.GetStageVersion(_currentLevel) },
                    { "failCount", failCount },
                    { "cancelCount", cancelCont },
                    { "useArrow", useArrow },
                    { "playTime", playTime },
                    { "starCount", starCount },
                });
            }
            else
            {
                _analyticsString.AppendFormat(InGameMgr._analyticsClear, _currentLevel + 1);
                result = Analytics.CustomEvent(_analyticsString.ToString(), new Dictionary<string, object>
                {
                    {"version", DataMgr.Instance.GetStageVersion(_currentLevel) },
                    { "failCount", failCount },
                    { "cancelCount", cancelCont },
                    { "useArrow", useArrow },
                    { "playTime", playTime },
                    { "starCount", starCount },
                });
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            if (result == AnalyticsResult.Ok)
            {
                DataMgr.Instance.ResetFailCancelCount(_currentLevel);
            }
        }
    }

    /// <summary>
    /// Sends only once fails plus cancels reach 10, for example 6 fails and 4 cancels. It returns
    /// true only on an Ok result, which is the caller's signal to reset the counts.
    /// </summary>
    bool RequestFailCancelData()
    {
        if (DataMgr.Instance.GetCancelCount(_currentLevel)+ DataMgr.Instance.GetFailCount(_currentLevel) >= 10)
        {
            _analyticsString.Remove(0, _analyticsString.Length);
            _analyticsString.AppendFormat(InGameMgr._analyticsFail, _currentLevel + 1);

            AnalyticsResult result = Analytics.CustomEvent(_analyticsString.ToString(), new Dictionary<string, object>
            {
                {"version", DataMgr.Instance.GetStageVersion(_currentLevel) },
                { "failCount", DataMgr.Instance.GetFailCount(_currentLevel) },
                { "cancelCount", DataMgr.Instance.GetCancelCount(_currentLevel) },
            });

            if (result == AnalyticsResult.Ok)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The state timer and skills stop while paused, but the button checks in Complete and Over
    /// still run during a pause.
    /// </summary>
    void Update()
    {
        if (!_bNowPause)
        {
            _cameraMgr.Update();

            UpdateSkillState();
            StateTimer();
        }
        switch (_eInGameState)
        {
            // Ready fades in and, for a live Story run, starts the tutorial check, then moves to
            // Play in the same frame.
            case InGameState.Ready:
                Fader.Instance.FadeOut(2.0f);

                if (!_nowReplay)
                {
                    switch (_eInGameMode)
                    {
                        case InGameMode.Story:
                            TutorialMgr.Instance.CheckStartInGame(_currentLevel, TutorialData.StartState.Start);
                            break;
                        case InGameMode.Defence:
                            break;
                        case InGameMode.TargetRange:
                            break;
                    }
                }

                SetInGameState(InGameState.Play);
                break;
            case InGameState.Play:
                if (!_bNowPause)
                {
                    MatchUpNPCResurrection();

                    // Completion is tested before game over, so killing the last NPC with the last
                    // arrow counts as a clear. Exit and restart are handled only on frames with
                    // neither outcome.
                    if (IsGameComplete())
                    {
                        SetInGameState(InGameState.Complete);
                    }
                    else if (IsGameOver()!= GameOverType.None)
                    {
                        // Story counts the failure and may send it to analytics. SaveCompleteLevel
                        // runs in every mode before the state switches to Over.
                        if (_eInGameMode == InGameMode.Story)
                        {
                            DataMgr.Instance.AddFailCount(_currentLevel);

                            if(RequestFailCancelData())
                            {
                                DataMgr.Instance.ResetFailCancelCount(_currentLevel);
                            }
                        }
                        DataMgr.Instance.SaveCompleteLevel(_currentLevel);

                        SetInGameState(InGameState.Over);
                    }
                    else if (ExitToMainMenu())
                    {
                        // Leaving mid-run counts as a cancel and discards the live recording.
                        // Restart below does the same but neither sends analytics nor saves.
                        if (_eInGameMode == InGameMode.Story)
                        {
                            if (!_nowReplay)
                            {
                                DataMgr.Instance.AddCancelCount(_currentLevel);

                                if(RequestFailCancelData())
                                {
                                    DataMgr.Instance.ResetFailCancelCount(_currentLevel);
                                }

                                DataMgr.Instance.SaveCompleteLevel(_currentLevel);
                                DataMgr.Instance._replayDataMgr.CancelRecord();
                            }
                        }
                        SetInGameState(InGameState.Exit);
                    }
                    else if (RestartInGame())
                    {
                        if (_eInGameMode == InGameMode.Story)
                        {
                            if (!_nowReplay)
                            {
                                DataMgr.Instance.AddCancelCount(_currentLevel);

                                DataMgr.Instance._replayDataMgr.CancelRecord();
                            }
                        }
                        SetInGameState(InGameState.Exit);
                    }
                    else
                    {
                        // The clock advances only on frames without a transition. Replay entries
                        // are applied after the advance, so an entry fires on the first frame its
                        // time is reached.
                        _playTime.SetValue(_playTime.GetValue() + MyTime.Instance.GetDeltaTime(false));

                        if (_nowReplay)
                        {
                            UpdateReplay();
                        }
                    }
                }
                break;
            case InGameState.Complete:

                if (ExitToMainMenu())
                {
                    SetInGameState(InGameState.Exit);
                }
                else if (RestartInGame())
                {
                    SetInGameState(InGameState.Exit);
                }
                else if (GoNextLevel())
                {
                    SetInGameState(InGameState.Exit);
                }
                break;
            case InGameState.Over:
                if (ExitToMainMenu())
                {
                    SetInGameState(InGameState.Exit);
                }
                else if (RestartInGame())
                {
                    SetInGameState(InGameState.Exit);
                }

                break;
            case InGameState.Exit:
                break;
        }
    }

    public float GetPlayTime()
    {
        return _playTime.GetValue();
    }

    public int GetCurrentLevel()
    {
        return _currentLevel;
    }

    /// <summary>
    /// Only Story can be completed, once no NPC in the list is alive. Defence and TargetRange end
    /// only through a ModeEnd game over.
    /// </summary>
    public bool IsGameComplete()
    {
        switch (_eInGameMode)
        {
            case InGameMode.Story:
                {
                    if (GetLiveNPCCount() <= 0)
                    {
                        return true;
                    }
                }
                break;
            case InGameMode.Defence:
                break;
            case InGameMode.TargetRange:
                break;
        }
        return false;
    }

    public GameOverType IsGameOver()
    {
        switch (_eInGameMode)
        {
            case InGameMode.Story:
                {
                    if(_gameOverType == GameOverType.None)
                    {
                        // WaitExplosion is last in the chain, so the grace timer ticks only while
                        // the other three conditions hold. Dead is checked afterwards, so a death
                        // in the same frame overrides EmptyArrow.
                        if (IsArrowEmpty() && GetLiveArrowCount() <= 0 
                            && GetLiveNPCCount() > 0 && !WaitExplosion())
                        {
                            _gameOverType = GameOverType.EmptyArrow;
                        }
                        if (_playerCtrl.GetDeadState() != PlayerCtrl.PlayerDeadState.Live || _wifeDamaged)
                        {
                            _gameOverType = GameOverType.Dead;
                        }
                    }
                }
                break;
            case InGameMode.Defence:
                {
                    if(_gameOverType == GameOverType.None)
                    {
                        if (_playerCtrl.GetDeadState() != PlayerCtrl.PlayerDeadState.Live)
                        {
                            _gameOverType = GameOverType.ModeEnd;
                        }
                    }
                }
                break;
            case InGameMode.TargetRange:
                if(_gameOverType == GameOverType.None)
                {
                    // TargetRange waits for every arrow in flight to land, then ends when the
                    // arrows run out or time is up.
                    if(GetLiveArrowCount() == 0)
                    {
                        if (IsArrowEmpty() || IsTimeUp())
                        {
                            _gameOverType = GameOverType.ModeEnd;
                        }
                    }
                }
                break;
        }

        return _gameOverType;
    }

    /// <summary>
    /// Reads DataMgr with _currentLevel, which is the negative mode key outside Story.
    /// </summary>
    public int GetMaxArrowCount()
    {
        return DataMgr.Instance.GetMaxArrowCountInLevel(_currentLevel);
    }

    //////////////////////////////////////////////////////////////////////////////arrow
    //////////////////////////////////////////////////////////////////////////////arrow
    public void RecoverArrowCount()
    {
        // Only Defence refills, and only when the stock is below the setting. The player's hand
        // and the HUD are refreshed after the refill.
        switch (_eInGameMode)
        {
            case InGameMode.Defence:
                if (_haveArrowCount.GetValue() < DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.DefenceArrowCount))
                {
                    _haveArrowCount.SetValue(DataMgr.Instance.GetGameSettingData((int)DataMgr.GameSetting.DefenceArrowCount));

                    SyncPCArrow();

                    _NoticeRefreshNumber(InGameRefreshNumberType.ArrowCount);
                }
                break;
            case InGameMode.TargetRange:
                break;
            case InGameMode.Story:
            default:
                break;
        }
    }

    public int GetHaveArrowCount()
    {
        return _haveArrowCount.GetValue();
    }

    /// <summary>
    /// A negative count adds arrows. The HUD notice fires only for a nonzero change.
    /// </summary>
    public void UseArrow(int count = 1)
    {
        _haveArrowCount.SetValue(_haveArrowCount.GetValue() - count);

        if(count != 0)
        {
            _NoticeRefreshNumber(InGameRefreshNumberType.ArrowCount);
        }
    }

    public bool IsArrowEmpty()
    {
        if(_haveArrowCount.GetValue() <= 0)
        {
            return true;
        }

        return false;
    }

    public bool IsTimeUp()
    {
        if (_playTime.GetValue() >= _modeTimeLimit)
        {
            return true;
        }

        return false;
    }

    public float GetModeTimeLimit()
    {
        return _modeTimeLimit;
    }

    public void AddLiveArrow(int count = 1)
    {
        _liveArrowCount += count;
    }

    /// <summary>
    /// The in-flight count drops even when objectDestroy is false, which leaves the GameObject to
    /// the caller.
    /// </summary>
    public void DistroyLiveArrow(GameObject arrowObject, bool objectDestroy = true)
    {
        _liveArrowCount--;
        if (objectDestroy)
        {
            Destroy(arrowObject);
        }
    }

    public int GetLiveArrowCount()
    {
        return _liveArrowCount;
    }

    //////////////////////////////////////////////////npc
    public NPCCtrl GetNPCCtrl(int npcID)
    {
        // Linear search by the NPC's own ID, not its list index. It returns null when no NPC
        // matches.
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if (_npcCtrlList[i].GetID() == npcID)
            {
                return _npcCtrlList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Story only. Every NPC except the one that died is told through its action controller.
    /// </summary>
    public void AlertNpcDead(int npcID)
    {
        if (_eInGameMode == InGameMode.Story)
        {
            for (int i = 0; i < _npcCtrlList.Count; i++)
            {
                if (_npcCtrlList[i].GetID() != npcID)
                {
                    _npcCtrlList[i]._actionCtrl.AlertOtherNPCDead(npcID);
                }
            }
        }
    }

    public void RecoverPlayer()
    {
        _playerCtrl.Recover();
    }

    public void KillAllMonster()
    {
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            _npcCtrlList[i].SetDie(Vector3.zero, -1);
        }
    }

    /// <summary>
    /// With holy power, every active NPC dies regardless of range or walls, and the player is
    /// spared. Otherwise an NPC dies if its body or head is within range and nothing on the
    /// BGObject layer blocks the line from the centre to its body. The player is hurt only when
    /// deadID is not -1, under the same range and line tests.
    /// </summary>
    public void AddExplosionForce(float force, Vector3 center, float range, int deadID, bool isHolyPower = false)
    {
        RaycastHit raycastInfo;
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if (_npcCtrlList[i].gameObject.activeSelf)
            {
                if (isHolyPower)
                {
                    _npcCtrlList[i].SetDieExplosion(force, center, range, deadID);
                }
                else if (Vector3.Distance(center, _npcCtrlList[i].GetPosition()) <= range ||
                    Vector3.Distance(center, _npcCtrlList[i].GetHeadPosition()) <= range)
                {
                    if (!MyUtil.CheckRaycast(center, _npcCtrlList[i].GetPosition(), range, out raycastInfo, 1 << LayerMask.NameToLayer("BGObject")))
                    {
                        _npcCtrlList[i].SetDieExplosion(force, center, range, deadID);
                    }
                }
            }
        }

        if (!isHolyPower && deadID != -1
            && Vector3.Distance(center, _playerCtrl.transform.position) <= range
            && !MyUtil.CheckRaycast(center, _playerCtrl.transform.position, range, out raycastInfo, 1 << LayerMask.NameToLayer("BGObject")))
        {
            _playerCtrl.ExplosionDamage(force, center, range);
        }
    }

    public int GetNPCCount()
    {
        return _npcCtrlList.Count;
    }

    /// <summary>
    /// npcID holds the index into _npcCtrlList, not the NPC's own ID. postion is the ground-plane x
    /// and z.
    /// </summary>
    private struct NPCPosInfo
    {
        public int npcID;
        public Vector2 postion;
        public bool active;
    }

    /// <summary>
    /// Runs every Play frame and pairs casters with NPCs that can be revived, greedily taking the
    /// globally closest remaining pair by squared XZ distance each round. For example, a revivable
    /// NPC A at (0,0) with casters X at (1,0) and Y at (5,0) gives X to A, and Y stays unmatched.
    /// An NPC able to do both is listed only as revivable.
    /// </summary>
    private void MatchUpNPCResurrection()
    {
        int rebirthCount = GetPossibleRebirthNPCPCount();

        if(rebirthCount >0)
        {
            int resurrectionCount = GetResurrectionNPCCount();

            if (resurrectionCount > 0)
            {
                NPCPosInfo[] rebirthInfo = new NPCPosInfo[rebirthCount];
                NPCPosInfo[] resurrectionInfo = new NPCPosInfo[resurrectionCount];

                resurrectionCount = 0;
                rebirthCount = 0;
                //setPosition
                for(int i =0; i<_npcCtrlList.Count; i++)
                {
                    if(_npcCtrlList[i].PossibleRebirth())
                    {
                        rebirthInfo[rebirthCount].active = true;
                        rebirthInfo[rebirthCount].npcID = i;
                        Vector3 pos = _npcCtrlList[i].GetPosition();
                        rebirthInfo[rebirthCount].postion = new Vector2(pos.x, pos.z);
                        rebirthCount++;
                    }
                    else if(_npcCtrlList[i].PossibleResurrectionSpell())
                    {
                        resurrectionInfo[resurrectionCount].active = true;
                        resurrectionInfo[resurrectionCount].npcID = i;
                        Vector3 pos = _npcCtrlList[i].GetPosition();
                        resurrectionInfo[resurrectionCount].postion = new Vector2(pos.x, pos.z);
                        resurrectionCount++;
                    }
                }

                //match
                for (; resurrectionCount > 0 && rebirthCount > 0; rebirthCount--, resurrectionCount--)
                {
                    float minDist = 0.0f;
                    int rebirthIdx = -1;
                    int resurrectionIdx = -1;

                    for (int i = 0; i < rebirthInfo.Length; i++)
                    {
                        if (rebirthInfo[i].active)
                        {
                            for (int j = 0; j < resurrectionInfo.Length; j++)
                            {
                                if (resurrectionInfo[j].active)
                                {
                                    float dist = MyUtil.GetDistance_noSQRT(rebirthInfo[i].postion, resurrectionInfo[j].postion);
                                    if (rebirthIdx == -1 || dist < minDist)
                                    {
                                        minDist = dist;
                                        rebirthIdx = i;
                                        resurrectionIdx = j;
                                    }
                                }
                            }
                        }
                    }

                    // The caster is given the target's own ID, looked up through the stored list
                    // index.
                    _npcCtrlList[resurrectionInfo[resurrectionIdx].npcID]._actionCtrl.SetResurrectionTarget(_npcCtrlList[rebirthInfo[rebirthIdx].npcID].GetID());
                    rebirthInfo[rebirthIdx].active = false;
                    resurrectionInfo[resurrectionIdx].active = false;
                }
            }
        }
    }

    public int GetResurrectionNPCCount()
    {
        int result = 0;
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if (_npcCtrlList[i].PossibleResurrectionSpell())
            {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the list index of the first NPC that can be revived, or -1 when there is none.
    /// </summary>
    public int GetRebirthNPCCtrl()
    {
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if (_npcCtrlList[i].PossibleRebirth())
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Counts NPCs whose _isDead flag is false, whether or not their GameObject is active.
    /// </summary>
    public int GetLiveNPCCount()
    {
        int result = 0;
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if (!_npcCtrlList[i]._isDead)
            {
                result++;
            }
        }
        return result;
    }

    public int GetPossibleRebirthNPCPCount()
    {
        int result = 0;
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if (_npcCtrlList[i].PossibleRebirth())
            {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// Only NPCs flagged _chaseWife start chasing.
    /// </summary>
    public void StartChaseToWife()
    {
        for (int i = 0; i < _npcCtrlList.Count; i++)
        {
            if (_npcCtrlList[i]._chaseWife)
            {
                _npcCtrlList[i].StartChase();
            }
        }
    }

    /// <summary>
    /// Each call ticks the timer by one frame's default delta before testing it. Calling it more
    /// than once per frame therefore drains it faster, and it stops at the first value at or below
    /// 0.
    /// </summary>
    public bool WaitExplosion()
    {
        if (_explosionWaitTime > 0.0f)
        {
            _explosionWaitTime -= GetInGameDeltaTime(false);
        }

        if (_explosionWaitTime > 0.0f)
        {
            return true;
        }

        return false;
    }

    public void SetWaitingReviewPopup(bool wait)
    {
        _bWitingReview = wait;
    }

    public bool GetWaitingReviewPopup()
    {
        return _bWitingReview;
    }

    public void OnClickExitButton()
    {
        _bExitButton = true;
    }

    public void OnClickRestartButton()
    {
        _bRestartButton = true;
    }

    public void OnClickNextButton()
    {
        _bNextButton = true;
    }

    public void PlayerDamage()
    {
        _playerCtrl.Damage();
    }

    /// <summary>
    /// The explosion is centred on the player with range 0.
    /// </summary>
    public void PlayerDamageForce(float force)
    {
        _playerCtrl.ExplosionDamage(force, _playerCtrl.transform.position, 0);
    }

    public PlayerCtrl.PlayerDeadState GetPlayerDeadState()
    {
        return _playerCtrl.GetDeadState();
    }

    public GameObject GetPlayerObject()
    {
        return _playerObject;
    }

    public Transform GetPlayerTransform()
    {
        return _playerTr;
    }

    public Vector3 GetWifePosition()
    {
        if(_wifeCtrl != null)
        {
            return _wifeCtrl.GetPosition();
        }

        return Vector3.zero;
    }
}
