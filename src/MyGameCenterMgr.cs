/*
 * Wraps Google Play Games for the menu. FirstSetGameCenter activates the platform, Login and the
 * Show methods sign the player in through Social.localUser, and scores and achievements are
 * reported through PlayGamesPlatform.Instance. Achievement rows are loaded from the resource table
 * once. CheckAchievementType compares a game event's two values with every row of that type and
 * reports full progress when the row's rule holds. FirstSetGameCenter must run before the other
 * calls so that Social is served by the Play Games platform.
 */
using UnityEngine;
using UnityEngine.Analytics;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

// GameCenter관련 데이터 보여주기 및 업적 컨트롤
public class MyGameCenterMgr : Singleton<MyGameCenterMgr>
{

    public enum GameCenterGameModeType : int
    {
        Defence = 0,
        Story
    }

    private bool _isLoaded;

    private AchievementData[] _acievementData;

    /// <summary>
    /// Exposes the base Singleton's stored instance cast to this type; the setter replaces it.
    /// </summary>
    public static MyGameCenterMgr Instance
    {
        set
        {
            Singleton<MyGameCenterMgr>.mInstance = value;
        }
        get
        {
            return Singleton<MyGameCenterMgr>.mInstance;
        }
    }

    public void InitMyGameCenterMgr()
    {
        // Guarded so the table loads only once, whether Start or an earlier caller gets here
        // first.
        if(_isLoaded == false)
        {
            _isLoaded = true;
            ResourceTableData.LoadAcievementData(ref _acievementData);
        }
    }

    void Start()
    {
        InitMyGameCenterMgr();
    }

    void Update()
    {
        
    }

    public void FirstSetGameCenter()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);

        PlayGamesPlatform.DebugLogEnabled = true;

        // Activate makes Play Games the platform behind Social, which Login and the Show methods
        // use.
        PlayGamesPlatform.Activate();
    }

    public void Login()
    {
        Social.localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                Debug.Log("GameCenter Login Success");
            }
            else
            {
                Debug.Log("GameCenter Login Fail");
            }
        });
    }

    public void ShowLeaderBoardView()
    {
        if (Social.localUser.authenticated == false)
        {
            // If sign-in succeeds, the board is shown from the callback; on failure, Login is
            // tried once more, and it only logs its result.
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    Social.ShowLeaderboardUI();
                    Debug.Log("GameCenter Login Success In MainMenu");
                }
                else
                {
                    Debug.Log("GameCenter Login Fail in MainMenu");
                    Login();
                }
            });
        }
        else
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI();
        }

    }

    public void RecordLeaderBoard(string leaderBoardID, int score)
    {
        PlayGamesPlatform.Instance.ReportScore(score, leaderBoardID, (bool success) =>
        {
            if (success)
            {
                Debug.Log("Report LeaderBoard success!!");
            }
            else
            {
                Debug.Log("Report LeaderBoard Fail!!");
            }
        });
    }

    public void ShowAchievementView()
    {
        if (Social.localUser.authenticated == false)
        {
            // Same sign-in flow as ShowLeaderBoardView, for the achievements screen.
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    Social.ShowAchievementsUI();
                    Debug.Log("Show Achive Call Show");
                }
                else
                {
                    Debug.Log("Show Achive re Login");
                    Login();
                }
            });
        }
        else
        {
            Social.ShowAchievementsUI();
        }
    }

    public void CheckAchievementType(AchievementData.AchieveType type, int value1, int value2 = 0)
    {
        for (int i = 0; i < _acievementData.Length; i++)
        {
            if (_acievementData[i].type == type)
            {
                switch (type)
                {
                    case AchievementData.AchieveType.LevelClearCount:
                    case AchievementData.AchieveType.LevelPerfectCount:
                        // Both values come from the caller and the row's own values are not read:
                        // 10 clears against a goal of 10 reports.
                        if (value1 >= value2)
                        {
                            RecordAchievement(_acievementData[i].sID, 100);
                        }
                        break;
                    case AchievementData.AchieveType.LevelClear_Arrow:
                    case AchievementData.AchieveType.LevelClear_Time:
                        // The row's value1 must equal the argument and its value2 must be at least
                        // value2: a row of (3, 40) matches arguments (3, 35) but not (3, 45).
                        if (_acievementData[i].value1.GetValue() == value1 &&
                            _acievementData[i].value2.GetValue() >= value2)
                        {
                            RecordAchievement(_acievementData[i].sID, 100);
                        }
                        break;
                    case AchievementData.AchieveType.KillMob_OneShot:
                    case AchievementData.AchieveType.KillMob_OneArrow:
                        // Reports when the row's value1 is at most the argument: a row of 3
                        // matches 3 or 5, but not 2.
                        if (_acievementData[i].value1.GetValue() <= value1)
                        {
                            RecordAchievement(_acievementData[i].sID, 100);
                        }
                        break;
                    case AchievementData.AchieveType.KillMob_Distance:
                        // The kill's distance must reach the row's value1: a row of 30 matches 30 or 40,
                        // but not 20.
                        if (_acievementData[i].value1.GetValue() <= value1)
                        {
                            RecordAchievement(_acievementData[i].sID, 100);
                        }
                        break;
                    case AchievementData.AchieveType.ModeGrade:
                        // value1 must match exactly, and the row's value2 must not exceed the
                        // argument.
                        if (_acievementData[i].value1.GetValue() == value1 &&
                            _acievementData[i].value2.GetValue() <= value2)
                        {
                            RecordAchievement(_acievementData[i].sID, 100);
                        }
                        break;
                }
            }
        }
    }

    public void RecordAchievement(string achievID, float progress)
    {
        // This class always passes 100, which Play Games treats as unlocked; no callback is given,
        // so the result is not observed.
        PlayGamesPlatform.Instance.ReportProgress(achievID, progress, null);
    }
}
