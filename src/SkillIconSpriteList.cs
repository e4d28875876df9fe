/*
 * Looks up skill icons: the integer skill index is cast to InGameMgr.SkillType, which selects a
 * per-skill sprite array indexed by level, and a separate lookup picks an active or passive
 * background.
 */
using UnityEngine;

public class SkillIconSpriteList : MonoBehaviour {

    public Sprite[] _iconSpriteArr_DetailedAngle;
    public Sprite[] _iconSpriteArr_Penetrate;
    public Sprite[] _iconSpriteArr_Concentrate;
    public Sprite[] _iconSpriteArr_MultiShot;
    public Sprite[] _iconSpriteArr_BentShot;

    public Sprite _bgSprite_Active;
    public Sprite _bgSprite_Passive;

	// Use this for initialization
	void Start () {		
	}
	
	// Update is called once per frame
	void Update () {		
	}

    /// <summary>
    /// Unrecognised skill indexes fall back to the first DetailedAngle sprite; level indexes the
    /// chosen array directly, so level 0 is its first sprite.
    /// </summary>
    public Sprite GetSkillIconSprite(int skillIdx, int level)
    {
        switch ((InGameMgr.SkillType)skillIdx)
        {
            case InGameMgr.SkillType.DetailedAngle:
                return _iconSpriteArr_DetailedAngle[level];
                
            case InGameMgr.SkillType.Penetrate:
                return _iconSpriteArr_Penetrate[level];
                
            case InGameMgr.SkillType.Concentrate:
                return _iconSpriteArr_Concentrate[level];
                
            case InGameMgr.SkillType.MultiShot:
                return _iconSpriteArr_MultiShot[level];
                
            case InGameMgr.SkillType.BentShot:
                return _iconSpriteArr_BentShot[level];
            default:
               return _iconSpriteArr_DetailedAngle[0];
        }
    }

    /// <summary>
    /// DetailedAngle, Concentrate and BentShot use the active background, Penetrate and MultiShot
    /// the passive one; unknown indexes get the active one.
    /// </summary>
    public Sprite GetSkillIconBGSprite(int skillIdx)
    {
        switch ((InGameMgr.SkillType)skillIdx)
        {
            case InGameMgr.SkillType.DetailedAngle:
            case InGameMgr.SkillType.Concentrate:
            case InGameMgr.SkillType.BentShot:
               return _bgSprite_Active;

            case InGameMgr.SkillType.Penetrate:
            case InGameMgr.SkillType.MultiShot:
                return _bgSprite_Passive;
            default:
                return _bgSprite_Active;
        }
    }
}
