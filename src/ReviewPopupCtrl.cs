/*
 * Drives the review request popup and its feedback and rating sub-popups. Showing a sub-popup
 * starts a MyUtil time-ratio animation, and Update writes its value to that popup's scale each
 * frame while it runs. Choosing to send feedback or rate the game marks the request complete,
 * which other code reads through GetReviewPopupComplete.
 */
using UnityEngine;

public class ReviewPopupCtrl : MonoBehaviour {

    public GameObject _reviewPopup;

    public GameObject _feedbackPopup;
    public GameObject _ratingPopup;

    private RectTransform _feedbackPopupRT;
    private RectTransform _ratingPopupRT;

    private bool _isComplete;

    /// <summary>
    /// One animation state per sub-popup, so both can run independently.
    /// </summary>
    private MyUtil.ChangeValueWithTimeRatioInfo _feedBackPopupActiveAniInfo;
    private MyUtil.ChangeValueWithTimeRatioInfo _ratingPopupActiveAniInfo;

    #region 
    private void Awake()
    {
        _feedbackPopupRT = _feedbackPopup.GetComponent<RectTransform>();
        _ratingPopupRT = _ratingPopup.GetComponent<RectTransform>();
    }
    
    // Use this for initialization
    void Start () {
        // Starts with only the main review popup visible and no animation running.
        _reviewPopup.SetActive(true);
        _feedbackPopup.SetActive(false);
        _ratingPopup.SetActive(false);
        _isComplete = false;
        _feedBackPopupActiveAniInfo._isChanging = false;
        _ratingPopupActiveAniInfo._isChanging = false;
    }
	
	// Update is called once per frame
	void Update () {
        if(_feedBackPopupActiveAniInfo._isChanging == true)
        {
            // The current animation value is applied uniformly to all three scale axes.
            MyUtil.UpdateValueWithTimeRatio(ref _feedBackPopupActiveAniInfo, Time.deltaTime);
            _feedbackPopupRT.localScale = new Vector3(_feedBackPopupActiveAniInfo._currentV, _feedBackPopupActiveAniInfo._currentV, _feedBackPopupActiveAniInfo._currentV);
        }
        if (_ratingPopupActiveAniInfo._isChanging == true)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _ratingPopupActiveAniInfo, Time.deltaTime);
            _ratingPopupRT.localScale = new Vector3(_ratingPopupActiveAniInfo._currentV, _ratingPopupActiveAniInfo._currentV, _ratingPopupActiveAniInfo._currentV);
        }
    }

    public void SetReviewPopupComplete(bool complete)
    {
        _isComplete = complete;
    }
    public bool GetReviewPopupComplete()
    {
        return _isComplete;
    }
    #endregion

    public void SetActiveFeedbackPopup(bool active)
    {
        if(active== true)
        {
            // The animation is initialised with 0.5, 1.0 and 0.2, and its current value is applied
            // before activation so the first visible frame already uses the animated scale.
            MyUtil.InitValueWithTimeRatio(ref _feedBackPopupActiveAniInfo, 0.5f, 1.0f, 0.2f);
            _feedbackPopupRT.localScale = new Vector3(_feedBackPopupActiveAniInfo._currentV, _feedBackPopupActiveAniInfo._currentV, _feedBackPopupActiveAniInfo._currentV);
        }
        _feedbackPopup.SetActive(active);
    }
    public void SetActiveRatingPopup(bool active)
    {
        if (active == true)
        {
            MyUtil.InitValueWithTimeRatio(ref _ratingPopupActiveAniInfo, 0.5f, 1.0f, 0.2f);
            _ratingPopupRT.localScale = new Vector3(_ratingPopupActiveAniInfo._currentV, _ratingPopupActiveAniInfo._currentV, _ratingPopupActiveAniInfo._currentV);
        }
        _ratingPopup.SetActive(active);
    }

    public void GoSendFeedback()
    {
        // Completion is recorded before handing off to the feedback e-mail.
        SetReviewPopupComplete(true);
        MyUtil.GoFeedbackEMail(0);
    }

    /// <summary>
    /// Opens the store page through Application.OpenURL and always returns true.
    /// </summary>
    public bool GoRateGame()
    {
        SetReviewPopupComplete(true);

        Application.OpenURL("market://details?id=com.zenvatia.fivearrows");
        return true;
    }

}
