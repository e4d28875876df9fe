/*
 * Turns the menu archer with horizontal drags and starts a draw on short taps. Each frame, real
 * touches are converted into one shape and fed to UpdateTouch; when no touch is down, the left
 * mouse button is used instead. UpdateTouch tracks a single finger in _touchInfo from Began to
 * Ended. A finger is only claimed when it starts inside this panel's rect and outside the
 * game-service button area. Drags then call AddPCYAngle on whichever MainMenuPCCtrl ChangePCCtrl
 * last supplied, and a release within 0.15 seconds of the start calls DrawArrow.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

// 메인 소스 3D 화살 쏘기 컨트롤
public class MainMenuPCTouchPanel : MonoBehaviour
{
    public GameObject _pcObject;
    MainMenuPCCtrl _maineMenuPCCtrl;

    private MyUtil.MyTouchInfo _touchInfo;
    private RectTransform _touchAreaRT;

    private float _screenWRatio = 1.0f;
    private float _fixelToAngleRatio = 1.0f;

    void Awake()
    {
        _maineMenuPCCtrl = _pcObject.GetComponent<MainMenuPCCtrl>();
        _touchAreaRT = GetComponent<RectTransform>();
        // A drag across the whole panel width turns 180 degrees; for a 900-wide panel, each pixel
        // is 0.2 degrees.
        _fixelToAngleRatio = 180f / _touchAreaRT.rect.width;

        _touchInfo.Init();
    }

    void Start()
    {
        
    }

    public void ChangePCCtrl(MainMenuPCCtrl pcCtrl)
    {
        _maineMenuPCCtrl = pcCtrl;
    }

    void Update()
    {
        AnalysisInput();
    }

    private void AnalysisInput()
    {
        MyUtil.ConvertTouchInfo converTouchInfo = new MyUtil.ConvertTouchInfo();

        if(Input.touchCount > 0)
        {
            // Every active touch is forwarded; UpdateTouch ignores those whose fingerId is not the
            // tracked one.
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch curTouch = Input.GetTouch(i);

                converTouchInfo._touchID = curTouch.fingerId;
                converTouchInfo._phase = curTouch.phase;
                converTouchInfo._deltaTime = curTouch.deltaTime;
                converTouchInfo._position = curTouch.position * _screenWRatio;

                UpdateTouch(converTouchInfo);
            }
        }
        else
        {
            
            // Mouse input stands in for finger 0 and is only read when no touch is down.
            if (Input.GetMouseButtonDown(0))
            {
                converTouchInfo._touchID = 0;
                converTouchInfo._phase = TouchPhase.Began;
                converTouchInfo._position = Input.mousePosition * _screenWRatio;
                converTouchInfo._deltaTime = Time.deltaTime;

                UpdateTouch(converTouchInfo);
            }
            else if (Input.GetMouseButton(0))
            {
                converTouchInfo._touchID = 0;
                converTouchInfo._phase = TouchPhase.Moved;
                converTouchInfo._position = Input.mousePosition * _screenWRatio;

                //마우스 테스트시 이전좌표와 바뀌지 않으면 Stationary 로 처리함
                if (_touchInfo._beforeX == converTouchInfo._position.x
                    && _touchInfo._beforeY == converTouchInfo._position.y)
                {
                    converTouchInfo._phase = TouchPhase.Stationary;
                }
                
                converTouchInfo._deltaTime = Time.deltaTime;

                UpdateTouch(converTouchInfo);
            }

            // Checked apart from the down/held branch, so a release is delivered in the frame the
            // button goes up.
            if (Input.GetMouseButtonUp(0))
            {
                converTouchInfo._touchID = 0;
                converTouchInfo._phase = TouchPhase.Ended;
                converTouchInfo._position = Input.mousePosition * _screenWRatio;
                converTouchInfo._deltaTime = Time.deltaTime;

                UpdateTouch(converTouchInfo);
            }
        }

       

    }

    private void UpdateTouch(MyUtil.ConvertTouchInfo convertedTouchInfo)
    {

        // While a popup is open, tracking is dropped, so a finger held through the popup cannot
        // turn or fire afterwards.
        if (MainMenuMgr.instance.GetActivePopup())
        {
            _touchInfo.Init();
            return;
        }
        // Positions are divided back by _screenWRatio so the hit tests see the raw screen point.
        if( _touchInfo._currentTouchCount == 0 && convertedTouchInfo._phase == TouchPhase.Began &&
            MainMenuMgr.instance.IsTouchedGPGSButtonArea(convertedTouchInfo._position/_screenWRatio) == false &&
            RectTransformUtility.RectangleContainsScreenPoint(_touchAreaRT, convertedTouchInfo._position/_screenWRatio, MainMenuMgr.instance._uiCamera))
        {
            _touchInfo._currentTouchCount = 1;
            _touchInfo._touchID = convertedTouchInfo._touchID;
        }

        if(_touchInfo._currentTouchCount > 0 && _touchInfo._touchID == convertedTouchInfo._touchID)
        {
            switch(convertedTouchInfo._phase)
            {
                case TouchPhase.Began:
                    _touchInfo._startX = convertedTouchInfo._position.x;
                    _touchInfo._startY = convertedTouchInfo._position.y;
                    _touchInfo._beforeX = convertedTouchInfo._position.x;
                    _touchInfo._beforeY = convertedTouchInfo._position.y;
                    _touchInfo._speedStartTime = Time.realtimeSinceStartup;

                    MainMenuMgr.instance.SetActiveGPGSButton(false);
                    break;
                case TouchPhase.Moved:
                    _touchInfo._deltaTime = convertedTouchInfo._deltaTime;

                    // Moving the finger left gives a positive change: going from x 500 to 450 on a
                    // 900-wide panel adds 10 degrees.
                    _maineMenuPCCtrl.AddPCYAngle((_touchInfo._beforeX - convertedTouchInfo._position.x) * _fixelToAngleRatio);
                    _touchInfo._beforeX = convertedTouchInfo._position.x;
                    _touchInfo._beforeY = convertedTouchInfo._position.y;
                    break;
                case TouchPhase.Stationary:
                    _touchInfo._beforeX = convertedTouchInfo._position.x;
                    _touchInfo._beforeY = convertedTouchInfo._position.y;
                    _touchInfo._deltaTime = convertedTouchInfo._deltaTime;
                    break;
                case TouchPhase.Ended:

                    // A tap is judged only by the time since Began, not by the distance moved, so
                    // a quick drag also fires. If the last x is in the left half of the screen,
                    // false is passed, and in the right half, true; DrawArrow turns these into the
                    // opposite heading or the start heading.
                    if(Time.realtimeSinceStartup - _touchInfo._speedStartTime < 0.15f)
                    {
                        if(_touchInfo._beforeX < Screen.width/2)
                        {
                            _maineMenuPCCtrl.DrawArrow(false);
                        }
                        else
                        {
                            _maineMenuPCCtrl.DrawArrow(true);
                        }
                        
                    }
                    
                    // Reset after every release, whether it was a tap or not.
                    _touchInfo.Init();
                    break;
                case TouchPhase.Canceled:
                    _touchInfo.Init();
                    break;
            }
        }
    }
}
