/*
 * Plays a skill-unlock effect and closes it on a tap: AniEnd marks the open animation as finished,
 * OnClickEndTouchArea then fires the Animator's tClose trigger, and CloseAniEnd clears the flag
 * and hides the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillOpenEffectCtrl : MonoBehaviour {
    public GameObject _sunShine1;
    public GameObject _sunShine2;
    public GameObject _skillBG;
    public GameObject _skillIcon;

    bool _openAniEnd;

    Animator _ani;

    // Use this for initialization
    void Start () {
        _ani = GetComponent<Animator>();
	}

    // Update is called once per frame
    void Update () {
		
	}

    public void SetActiveEffect(bool active)
    {
        gameObject.SetActive(active);
    }

    //에니메이션 끝
    public void AniEnd()
    {
        _openAniEnd = true;
    }

    //에니메이션 끝. 닫기
    public void CloseAniEnd()
    {
        _openAniEnd = false;
        SetActiveEffect(false);
    }

    public void OnClickEndTouchArea()
    {
        // Taps that come before AniEnd are ignored.
        if (_openAniEnd)
        {
            _ani.SetTrigger("tClose");
        }
    }

}
