/*
 * Drives one 3D archer in the main menu. Every frame it pins the bow string's centre to the right
 * hand. It turns the model on Y in two ways: directly from touch drags, or through a timed return
 * tween that a draw starts. A draw is accepted once and then ignored until SetDrawFlag(false) is
 * called, and nothing in this class makes that call.
 */
using UnityEngine;
using UnityEngine.UI;

// 메인화면에서 3D 캐릭터 제어
public class MainMenuPCCtrl : MonoBehaviour
{
    private Transform _pcTr;
    private Animator _anim;
    
    public GameObject _rightHand;

    public GameObject _inHandBow;
    public GameObject _underShadow;
    
    private BowCtrl _inHandBowCtrl;

    private float _firstYAngle;
    private MyUtil.ChangeValueWithTimeRatioInfo _returnAngleInfo;

    private bool _nowDraw;


    private void Awake()
    {
        _nowDraw = false;

        _pcTr = GetComponent<Transform>();
        _anim = GetComponent<Animator>();

        // Captured before any drag so ReturnFirstYAngle has a fixed home heading to turn back to.
        _firstYAngle = _pcTr.eulerAngles.y;

        _inHandBowCtrl = _inHandBow.GetComponent<BowCtrl>();
    }

    private void Start()
    {
        // Run once before the first Update so the string starts on the hand.
        SyncBowStringToRightHand();
    }

    private void Update()
    {
        SyncBowStringToRightHand();

        // The tween is started only by ReturnFirstYAngle; while it runs, its current value is
        // written as the absolute Y angle each frame.
        if (_returnAngleInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _returnAngleInfo, Time.deltaTime, true);
            SetPCYAngle(_returnAngleInfo._currentV);
        }

    }

    public void SetActiveUnderShadow(bool active)
    {
        _underShadow.SetActive(active);
    }

    public void SyncBowStringToRightHand()
    {
        // The string is moved and the draw pose re-blended only when the hand has actually moved,
        // so a still hand costs no update.
        if (_inHandBowCtrl.GetLineCenterPosition() != _rightHand.transform.position)
        {
            _inHandBowCtrl.SetLineCenterPosition( _rightHand.transform.position);
            _inHandBowCtrl.BlendDrawAnimation();
        }
    }

    public float GetPCYAngle()
    {
        return _pcTr.eulerAngles.y;
    }

    public void SetPCYAngle(float angleY)
    {
        _pcTr.eulerAngles = new Vector3(_pcTr.eulerAngles.x, angleY, _pcTr.eulerAngles.z);
    }

    public void AddPCYAngle(float angle)
    {
        _pcTr.eulerAngles = new Vector3(_pcTr.eulerAngles.x, _pcTr.eulerAngles.y + angle, _pcTr.eulerAngles.z);
    }

    public void ReturnFirstYAngle(bool direction)
    {
        float returnAngle;
        if (direction)
        {
            returnAngle = MyUtil.GetVelocityFasterToTarget(_pcTr.eulerAngles.y, _firstYAngle);
        }
        else
        {
            // Direction false aims at the heading opposite the start, the first angle plus 180.
            returnAngle = MyUtil.GetVelocityFasterToTarget(_pcTr.eulerAngles.y, _firstYAngle + 180);
        }

        // Turns of 40 degrees or less start no tween. The third argument scales with the size of
        // the turn: 120 degrees gives 0.2, and 60 gives 0.1.
        if (Mathf.Abs(returnAngle) > 40f)
        {
            MyUtil.InitValueWithTimeRatio(ref _returnAngleInfo, _pcTr.eulerAngles.y, _pcTr.eulerAngles.y + returnAngle, Mathf.Abs(returnAngle)/600f, 0f, 0f, 0f);
        }
    }

    public void DrawArrow(bool direction)
    {
        if (_nowDraw == false)
        {
            SetDrawFlag(true);
            
            ReturnFirstYAngle(direction);
            _anim.SetTrigger("tDraw");
            SoundMgr.Instance.PlayFX(10001, 1.0f);
        }
        else
        {
            Debug.Log("now DrawTrue!!!!!!!!!!!!!!!!");    
        }
        
    }

    public void SetDrawFlag(bool flag)
    {
        _nowDraw = flag;
    }
}
