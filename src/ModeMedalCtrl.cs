/*
 * Shows a rank medal icon from an IconListCtrl and animates changes to it. PlayChangeEffect sets
 * the new sprite on an overlay image and starts a coroutine chain. After the given delay, the
 * particle effect and overlay appear with a sound. 0.2 seconds later, the base icon switches with
 * a second sound, and 0.3 seconds after that the effect and overlay are hidden. In stepped mode
 * the chain repeats one rank at a time until the target shows, with ChangingRank reporting true
 * meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModeMedalCtrl : MonoBehaviour {
    private bool _isInit;
    public GameObject _iconArrPrefab;
    private IconListCtrl _iconListCtrl;
    public GameObject _iconImgObject;
    private Image _iconImg;
    public GameObject _newIconImgObject;
    private Image _newIconImg;
    private Animator _newIconAnimator;
    private int _currentIconIdx;
    private int _newIconIdx;

    public GameObject _BgImg;
    public GameObject _specialImg;
    public GameObject _ribbon;
    public GameObject _changeEffect;
    private ParticleSystem _changeEffectParticle;

    /// <summary>
    /// Waited once in PlayeChangeEffectDelay and then cleared, so later steps of a stepped change
    /// start without the delay.
    /// </summary>
    private float _changeEffectDelay;

    private struct OneStepChangeRankInfo
    {
        public bool isChanging;
        public int changeTargetRank;
        public int currentRank;
    }

    private OneStepChangeRankInfo _changeRankInfo;

    private void Awake()
    {
        Init();
    }

    void Start () {
        ChangeIconImg();
    }
	
	// Update is called once per frame
	void Update () {		
	}

    #region public function
    /// <summary>
    /// Caches components once; SetIconImg checks _isInit to know whether the Image is ready.
    /// </summary>
    private void Init()
    {
        if (_isInit == false)
        {
            _iconListCtrl = _iconArrPrefab.GetComponent<IconListCtrl>();
            _iconImg = _iconImgObject.GetComponent<Image>();
            _newIconImg = _newIconImgObject.GetComponent<Image>();
            _newIconAnimator = _newIconImgObject.GetComponent<Animator>();

            if (_changeEffect != null)
            {
                _changeEffectParticle = _changeEffect.GetComponent<ParticleSystem>();
            }
            _changeRankInfo.isChanging = false;
            _isInit = true;
        }
    }

    /// <summary>
    /// Before Init, only the index is stored and Start applies it; passing the current index does
    /// nothing.
    /// </summary>
    public void SetIconImg(int rankIdx)
    {
        if(_currentIconIdx != rankIdx)
        {
            _currentIconIdx = rankIdx;
            if (_isInit)
            {
                ChangeIconImg();
            }
        }
    }

    private void ChangeIconImg()
    {
        _iconImg.sprite = _iconListCtrl.GetIconSprite(_currentIconIdx);
    }

    public bool ChangingRank()
    {
        return _changeRankInfo.isChanging;
    }
    /// <summary>
    /// With directLast the overlay jumps straight to newIconRank; otherwise it starts one rank
    /// above the current icon and EndChangeEffect steps toward newIconRank.
    /// </summary>
    public void PlayChangeEffect(float delayTime, int newIconRank, bool directLast = true)
    {
        _changeEffectDelay = delayTime;

        if(directLast == false)
        {
            _changeRankInfo.isChanging = true;
            _changeRankInfo.changeTargetRank = newIconRank;
            _changeRankInfo.currentRank = _currentIconIdx + 1;

            _newIconIdx = _changeRankInfo.currentRank;
            _newIconImg.sprite = _iconListCtrl.GetIconSprite(_newIconIdx);
        }
        else
        {
            _changeRankInfo.isChanging = false;
            _newIconIdx = newIconRank;
            _newIconImg.sprite = _iconListCtrl.GetIconSprite(_newIconIdx);
        }
        StartCoroutine(PlayeChangeEffectDelay());
    }
    #endregion

    #region private function
    private IEnumerator PlayeChangeEffectDelay()
    {
        yield return new WaitForSeconds(_changeEffectDelay);
        _changeEffectDelay = 0.0f;
        _changeEffect.SetActive(true);
        _changeEffectParticle.Play();
        _newIconImgObject.SetActive(true);
        SoundMgr.Instance.PlayFX(SoundMgr.FxSoundType.ArrowGet, 1.0f);
        StartCoroutine(ChangeBaseIconImg());
    }

    private IEnumerator ChangeBaseIconImg()
    {
        yield return new WaitForSeconds(0.2f);
        SetIconImg(_newIconIdx);
        SoundMgr.Instance.PlayFX(SoundMgr.FxSoundType.TankLevelUP, 1.0f);

        StartCoroutine(EndChangeEffect());
    }

    private IEnumerator EndChangeEffect()
    {
        yield return new WaitForSeconds(0.3f);
        OffChangeEffect();

        // Example: current icon 2, target 4. The first pass shows 3 and finds 3 ≠ 4, so it steps
        // to 4 and reruns the chain; the next pass finds 4 = 4 and clears isChanging.
        if (_changeRankInfo.isChanging)
        {
            if(_changeRankInfo.changeTargetRank == _changeRankInfo.currentRank)
            {
                _changeRankInfo.isChanging = false;
            }
            else
            {
                _changeRankInfo.currentRank++;
                _newIconIdx = _changeRankInfo.currentRank;
                _newIconImg.sprite = _iconListCtrl.GetIconSprite(_newIconIdx);
                StartCoroutine(PlayeChangeEffectDelay());
            }
        }
    }

    /// <summary>
    /// Clears live particles before deactivating so the next Play starts without leftovers.
    /// </summary>
    public void OffChangeEffect()
    {
        _changeEffectParticle.Clear();
        _changeEffect.SetActive(false);
        _newIconImgObject.SetActive(false);
    }
    #endregion
}
