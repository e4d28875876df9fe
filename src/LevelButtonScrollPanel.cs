/*
 * Runs a horizontally scrolling level selector that reuses a small ring of level buttons instead
 * of creating one per level. Each frame, Update first advances any fling, animated move or snap in
 * UpdateScroll, then reads touch or mouse input in AnalysisInput, which feeds UpdateTouch.
 * Dragging moves the content through MoveScroll, which shifts the scroll RectTransform and lets
 * SwapButton move buttons that left the screen to the other end with a new level number. Level n
 * sits at x = n × pitch (button width plus gap) inside the content, so resting on level n means a
 * content x of -n × pitch; snapping and animated moves aim for such positions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelButtonScrollPanel : MonoBehaviour
{
    RectTransform _touchAreaRT;      // 입력을 감지하는 오브젝트의 RectTransform
    public GameObject _scrollRectObject;     // 스크롤 되는 오브젝트
    RectTransform _scrollRectRT;

    public GameObject _buttonPrefab;   // 레벨 선택 버튼 프리팹
    public GameObject _firstButton;    // 가장 처음에 생성되는 버튼
    public float _buttonWGap;      // 레벨 선택 버튼 간의 간격
    /// <summary>
    /// Read from _firstButton in InitButtons; together with _buttonWGap it forms the pitch between
    /// neighbouring levels.
    /// </summary>
    float _buttonW;                 // 레벨 선택 버튼의 가로 길이

    /// <summary>
    /// Touch positions are multiplied by this so drag distances are in the scroll rect's units; the
    /// hit test divides it back out to get screen pixels. It is set once in Awake.
    /// </summary>
    float _screenWRatio = 1f;    // 스크롤 영역의 가로 길이를 화면 가로 길이로 나눈 값

    /// <summary>
    /// Lowest and highest level numbers currently assigned to pooled buttons; they always differ by
    /// pool size - 1 and move together in SwapButton.
    /// </summary>
    int _leftLevelIdx;
    int _rightLevelIdx;
    /// <summary>
    /// Last level index from DataMgr; scrolling, recycling and snapping stop at it.
    /// </summary>
    int _endLevelIdx;

    [HideInInspector]
    public MyScrollMoveType _scrollMoveType = MyScrollMoveType.H;
    /// <summary>
    /// Pool of level buttons; the button showing level L always sits at index L % length, so
    /// SwapButton can find the edge buttons without searching.
    /// </summary>
    MainMenuLevelButton[] _buttonCtrList;  // 버튼 오브젝트

    ScrollInfo _scrollInfo;    // 스크롤 정보

    /// <summary>
    /// Brings the fling speed to zero over 0.1 s once the content is pushed past either end.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _scrollLimitMoveInfo;    // 스크롤 관련 시간비율에 따른 값 변화
    /// <summary>
    /// Drives animated moves to a level position, used by snapping and SetFocuseLevel.
    /// </summary>
    MyUtil.ChangeValueWithTimeRatioInfo _scrollAutoMoveInfo;    // 스크롤 관련 시간비율에 따른 값 변화

    MyUtil.MyTouchInfo _touchInfo;      // 터치 관련 정보
    /// <summary>
    /// Set once a drag passes the 5-unit threshold; NowScrollMoving reports it.
    /// </summary>
    bool _scrollMoveTouch;    // 스크롤을 터치로 움직이는 중인지

    public enum MyScrollMoveType { V, H, VH }


    /// <summary>
    /// Order matters: the scroll rect, the ratio and the end level must be ready before
    /// InitButtons, which runs last.
    /// </summary>
    void Awake()
    {
        _touchAreaRT = GetComponent<RectTransform>();
        _scrollRectRT = _scrollRectObject.GetComponent<RectTransform>();

        _screenWRatio = _scrollRectRT.rect.width / Screen.width;
        _scrollInfo.Init();
        _scrollLimitMoveInfo._isChanging = false;
        _scrollAutoMoveInfo._isChanging = false;

        _touchInfo.Init();

        _endLevelIdx = DataMgr.Instance.GetMaxLevel();

        InitScrollInfo();
        InitButtons();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    void InitButtons()
    {
        _buttonW = _firstButton.GetComponent<RectTransform>().rect.width;
        // Number of pooled buttons: how many pitches fit across the scroll rect, plus two.
        // Example: width 1000, button 150 and gap 50 give 5 + 2 = 7.
        int buttonCount = (int)(_scrollRectRT.rect.width / (_buttonW + _buttonWGap)) + 2;
        if (_endLevelIdx + 1 < buttonCount)
        {
            buttonCount = _endLevelIdx + 1;
        }

        int nowLevel = DataMgr.Instance.GetCurrentLevel();
        // Places the current level at the content origin before the buttons are laid out, using x
        // = -pitch × level.
        _scrollRectRT.anchoredPosition3D = new Vector3(-GetButtonXPosInPanel(nowLevel), _scrollRectRT.anchoredPosition3D.y, _scrollRectRT.anchoredPosition3D.z);

        int startLevel = 0;


        // Chooses the first pooled level so the current level is near the middle of the pool,
        // clamped at both ends. Example with 7 buttons and end level 30: level 10 starts at 7
        // (levels 7 to 13), level 1 starts at 0, and level 29 starts at 24 (levels 24 to 30).
        if (nowLevel < buttonCount / 2)
        {
            startLevel = 0;
        }
        else if (nowLevel > _endLevelIdx - buttonCount / 2)
        {
            startLevel = _endLevelIdx - buttonCount + 1;
        }
        else
        {
            startLevel = nowLevel - buttonCount / 2;
        }

        _buttonCtrList = new MainMenuLevelButton[buttonCount];
        for (int i = 0; i < buttonCount; i++)
        {
            GameObject tempButton;
            // The scene's existing first button becomes one pool entry; the rest are cloned under
            // the scroll object so they move with it.
            if (i == 0)
            {
                tempButton = _firstButton;
            }
            else
            {
                tempButton = Instantiate(_buttonPrefab, _scrollRectObject.transform);
            }
            RectTransform tempRT = tempButton.GetComponent<RectTransform>();
            tempRT.anchoredPosition3D = new Vector3(GetButtonXPosInPanel(startLevel + i), 0f, 0f);
            tempRT.localScale = new Vector3(1f, 1f, 1f);
            // Stored at level % pool size, the index SwapButton relies on; SetScrollPanel gives
            // each button a reference back to this panel.
            _buttonCtrList[(startLevel + i) % buttonCount] = tempButton.GetComponent<MainMenuLevelButton>();
            _buttonCtrList[(startLevel + i) % buttonCount].SetLevelNumber(startLevel + i);
            _buttonCtrList[(startLevel + i) % buttonCount].SetScrollPanel(this);
        }
        _leftLevelIdx = startLevel;
        _rightLevelIdx = startLevel + _buttonCtrList.Length - 1;
    }

    // Update is called once per frame
    void Update()
    {
        // Motion from the current state is applied first; input read afterwards, such as a new
        // touch stopping a fling, takes effect from the next frame.
        UpdateScroll();
        AnalysisInput();
    }


    void InitScrollInfo()
    {
        
    }


    /// <summary>
    /// Content-space x of a level's button, pitch × index: e.g. with button 150 and gap 50, level 3
    /// is at 200 × 3 = 600.
    /// </summary>
    float GetButtonXPosInPanel(int levelIndex)
    {
        return (_buttonW + _buttonWGap) * levelIndex;
    }




    /// <summary>
    /// Every movement path goes through here, so buttons are recycled whenever the content moves.
    /// The axis not allowed by _scrollMoveType is zeroed, so with the default H any vertical drag
    /// is dropped.
    /// </summary>
    void MoveScroll(float moveX, float moveY)
    {
        switch (_scrollMoveType)
        {
            case MyScrollMoveType.V:
                moveX = 0f;
                break;
            case MyScrollMoveType.H:
                moveY = 0f;
                break;
            case MyScrollMoveType.VH:
                break;
        }

        _scrollRectRT.anchoredPosition3D = new Vector3(_scrollRectRT.anchoredPosition3D.x + moveX, _scrollRectRT.anchoredPosition3D.y + moveY, _scrollRectRT.anchoredPosition3D.z);

        SwapButton(moveX);
    }


    /// <summary>
    /// Negative x means the content moved left. Starting from the leftmost level, each button
    /// reported off the left side is moved one past the right end and given that level, until a
    /// button is still on screen or the right end reaches the last level. Example with 7 buttons on
    /// levels 3 to 9: the button for 3 (index 3) becomes level 10, still at index 10 % 7 = 3.
    /// Positive x mirrors this from the right end, stopping at level 0.
    /// </summary>
    void SwapButton(float directionX)
    {
        if (directionX < 0f)
        {
            int tempIdx = _leftLevelIdx;
            for (int i = tempIdx; i < tempIdx + _buttonCtrList.Length; i++)
            {
                if (_rightLevelIdx >= _endLevelIdx)
                {
                    break;
                }
                if (_buttonCtrList[i % _buttonCtrList.Length].GetPositionInScreen() == MainMenuLevelButton.PositionInScreen.Left)
                {
                    _rightLevelIdx++;
                    _leftLevelIdx++;
                    _buttonCtrList[i % _buttonCtrList.Length].SetRectTrPos(GetButtonXPosInPanel(_rightLevelIdx), 0f);
                    _buttonCtrList[i % _buttonCtrList.Length].SetLevelNumber(_rightLevelIdx);
                }
                else
                {
                    break;
                }
            }
        }
        else if (directionX > 0f)
        {
            int tempIdx = _rightLevelIdx;
            for (int i = tempIdx; i >= 0; i--)
            {
                if (_leftLevelIdx <= 0)
                {
                    break;
                }
                if (_buttonCtrList[i % _buttonCtrList.Length].GetPositionInScreen() == MainMenuLevelButton.PositionInScreen.Right)
                {
                    _rightLevelIdx--;
                    _leftLevelIdx--;
                    _buttonCtrList[i % _buttonCtrList.Length].SetRectTrPos(GetButtonXPosInPanel(_leftLevelIdx), 0f);
                    _buttonCtrList[i % _buttonCtrList.Length].SetLevelNumber(_leftLevelIdx);
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Starts an animated move from the current x to the level's resting position -pitch × level
    /// over moveTime seconds; UpdateScroll plays it.
    /// </summary>
    void GoButtonPos(int levelIndex, float moveTime = 0.2f)
    {
        MyUtil.InitValueWithTimeRatio(ref _scrollAutoMoveInfo, _scrollRectRT.anchoredPosition3D.x, -GetButtonXPosInPanel(levelIndex), moveTime);
    }

    /// <summary>
    /// Runs one of three modes in priority order: inertial fling, animated move, or, while
    /// _touchInfo._touchID is -1, snapping to the nearest level.
    /// </summary>
    void UpdateScroll()
    {
        if (_scrollInfo._nowMoving)
        {
            MoveScroll(_scrollInfo._currentSpeed * Time.deltaTime, 0f);
            // Past level 0 (x > 0) or the last level (x < -pitch × end), the fling is braked. The
            // first frame only sets up a 0.1 s decay from the current speed to 0; later frames
            // apply it and end the fling when it finishes, after which snapping brings the content
            // back inside.
            if (_scrollRectRT.anchoredPosition3D.x > 0 || _scrollRectRT.anchoredPosition3D.x < -GetButtonXPosInPanel(_endLevelIdx))
            {
                if (!_scrollLimitMoveInfo._isChanging)
                {
                    MyUtil.InitValueWithTimeRatio(ref _scrollLimitMoveInfo, _scrollInfo._currentSpeed, 0f, 0.1f);
                }
                else
                {
                    MyUtil.UpdateValueWithTimeRatio(ref _scrollLimitMoveInfo, Time.deltaTime);
                    _scrollInfo._currentSpeed = _scrollLimitMoveInfo._currentV;
                    if (!_scrollLimitMoveInfo._isChanging)
                    {
                        _scrollInfo.Init();
                    }
                }
            }
            else
            {
                // Inside the bounds, the speed drops by friction × GetNomalizeV(speed) × frame
                // time each frame; the fling ends instead once that step would be larger than the
                // remaining speed.
                float speedDrop = _scrollInfo._friction * MyUtil.GetNomalizeV(_scrollInfo._currentSpeed) * Time.deltaTime;
                if (Mathf.Abs(_scrollInfo._currentSpeed) < Mathf.Abs(speedDrop))
                {
                    _scrollInfo.Init();
                }
                else
                {
                    _scrollInfo._currentSpeed -= speedDrop;
                }
            }
        }
        else if (_scrollAutoMoveInfo._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref _scrollAutoMoveInfo, Time.deltaTime);
            // Moves by the difference between the interpolated value and the current x, so the
            // content lands exactly on that value while MoveScroll still recycles buttons.
            MoveScroll(_scrollAutoMoveInfo._currentV - _scrollRectRT.anchoredPosition3D.x, 0f);
            if (!_scrollAutoMoveInfo._isChanging)
            {
                _scrollInfo.Init();
            }
        }
        else if (_touchInfo._touchID == -1)
        {
            // tempMod is the distance past the last whole pitch; C# % keeps the dividend's sign,
            // hence Abs. Within 0.05 the content counts as resting, and no move starts.
            float pitch = _buttonW + _buttonWGap;
            float tempMod = Mathf.Abs(_scrollRectRT.anchoredPosition3D.x % pitch);
            if (tempMod > 0.05f)
            {
                float contentX = _scrollRectRT.anchoredPosition3D.x;
                // GetFocusedLevel truncates toward zero, so it is negative only when the content
                // is more than one pitch to the right of level 0.
                int tempNearIndex = GetFocusedLevel();
                if(tempNearIndex < 0)
                {
                    GoButtonPos(0, 0.2f);
                }
                else if(tempNearIndex >= _endLevelIdx)
                {
                    GoButtonPos(_endLevelIdx, 0.2f);
                }
                else
                {
                    // Less than half a pitch past a level goes back to it, otherwise forward to
                    // the next one. Example with pitch 200: x = -330 gives level 1 and remainder
                    // 130, so it moves to level 2 at -400; x = -250 gives remainder 50 and returns
                    // to level 1 at -200. A positive x always returns to tempNearIndex.
                    if (tempMod < pitch * 0.5f || contentX > 0f)
                    {
                        GoButtonPos(tempNearIndex, 0.1f);
                    }
                    else
                    {
                        GoButtonPos(tempNearIndex + 1, 0.1f);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Turns this frame's input into ConvertTouchInfo records for UpdateTouch. Each real touch
    /// passes with its finger id; only when there are none is the left mouse button emulated as
    /// finger 0. Positions are scaled by _screenWRatio into scroll-rect units.
    /// </summary>
    void AnalysisInput()
    {
        MyUtil.ConvertTouchInfo convertedTouchInfo = new MyUtil.ConvertTouchInfo();
        // 스마트폰에서 터치 입력이 있을 경우
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch tempTouch = Input.GetTouch(i);
                convertedTouchInfo._touchID = tempTouch.fingerId;
                convertedTouchInfo._phase = tempTouch.phase;
                convertedTouchInfo._deltaTime = tempTouch.deltaTime;
                convertedTouchInfo._position = tempTouch.position * _screenWRatio;
                UpdateTouch(convertedTouchInfo);
            }
        }
        // PC 마우스 입력을 터치로 간주할 경우
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                convertedTouchInfo._touchID = 0;
                convertedTouchInfo._phase = TouchPhase.Began;
                convertedTouchInfo._position = Input.mousePosition * _screenWRatio;
                convertedTouchInfo._deltaTime = Time.deltaTime;
                UpdateTouch(convertedTouchInfo);
            }
            else if (Input.GetMouseButton(0))
            {
                convertedTouchInfo._touchID = 0;
                convertedTouchInfo._phase = TouchPhase.Moved;
                convertedTouchInfo._position = Input.mousePosition * _screenWRatio;
                // A held mouse that has not moved from the last recorded position is reported as
                // Stationary, as a real touch would be, which pauses the fling measurement.
                if (_touchInfo._beforeX == convertedTouchInfo._position.x && _touchInfo._beforeY == convertedTouchInfo._position.y)
                {
                    convertedTouchInfo._phase = TouchPhase.Stationary;
                }
                convertedTouchInfo._deltaTime = Time.deltaTime;
                UpdateTouch(convertedTouchInfo);
            }
            // A separate if rather than else, so a press and release within the same frame still
            // deliver both Began and Ended.
            if (Input.GetMouseButtonUp(0))
            {
                convertedTouchInfo._touchID = 0;
                convertedTouchInfo._phase = TouchPhase.Ended;
                convertedTouchInfo._position = Input.mousePosition * _screenWRatio;
                convertedTouchInfo._deltaTime = Time.deltaTime;
                UpdateTouch(convertedTouchInfo);
            }
        }
    }

    /// <summary>
    /// Follows a single finger: a Began inside the touch area claims it while none is tracked, and
    /// events from other finger ids are then ignored.
    /// </summary>
    void UpdateTouch(MyUtil.ConvertTouchInfo convertedTouchInfo)
    {
        // While a popup is open, tracking is dropped and the event ignored, so the selector does
        // not scroll behind the popup.
        if(MainMenuMgr.instance.GetActivePopup() == true)
        {
            _touchInfo.Init();
            return;
        }

        if (_touchInfo._currentTouchCount == 0 && convertedTouchInfo._phase == TouchPhase.Began)
        {
            // 터치된 위치가 스크롤을 할 수 있는 범위 내인지 확인.
            if (RectTransformUtility.RectangleContainsScreenPoint(_touchAreaRT, convertedTouchInfo._position / _screenWRatio, MainMenuMgr.instance._uiCamera))
            {
                _touchInfo._currentTouchCount = 1;
                _touchInfo._touchID = convertedTouchInfo._touchID;
            }
        }
        if (_touchInfo._currentTouchCount > 0 && _touchInfo._touchID == convertedTouchInfo._touchID)
        {
            switch (convertedTouchInfo._phase)
            {
                // A new touch stops any fling or animated move and starts a fling measurement from
                // this point; it also switches off the GPGS button through MainMenuMgr.
                case TouchPhase.Began:
                    _scrollMoveTouch = false;
                    _scrollInfo.Init();
                    _scrollLimitMoveInfo._isChanging = false;
                    _scrollAutoMoveInfo._isChanging = false;
                    _touchInfo._startX = convertedTouchInfo._position.x;
                    _touchInfo._startY = convertedTouchInfo._position.y;
                    _touchInfo._beforeX = convertedTouchInfo._position.x;
                    _touchInfo._beforeY = convertedTouchInfo._position.y;
                    _touchInfo._speedFlag = true;
                    _touchInfo._speedStartPoint = convertedTouchInfo._position;
                    _touchInfo._speedStartTime = Time.realtimeSinceStartup;
                    _touchInfo._speedEndTime = _touchInfo._speedStartTime;
                    _touchInfo._speedBeforePoint = convertedTouchInfo._position;
                    MainMenuMgr.instance.SetActiveGPGSButton(false);
                    break;
                case TouchPhase.Moved:
                    // Nothing moves until the finger has gone more than 5 units horizontally from
                    // _speedStartPoint, so a tap does not scroll. The first move past that point
                    // applies the whole distance from _beforeX, so no movement is lost.
                    if (Mathf.Abs(convertedTouchInfo._position.x - _touchInfo._speedStartPoint.x) > 5)
                    {
                        _scrollMoveTouch = true;
                        _touchInfo._deltaTime = convertedTouchInfo._deltaTime;
                        MoveScroll(convertedTouchInfo._position.x - _touchInfo._beforeX, convertedTouchInfo._position.y - _touchInfo._beforeY);
                        _touchInfo._beforeX = convertedTouchInfo._position.x;
                        _touchInfo._beforeY = convertedTouchInfo._position.y;
                        // While the measurement runs, its end point and time advance. After a
                        // Stationary pause it restarts here, so the fling speed reflects only the
                        // last unbroken stretch of the drag.
                        if (_touchInfo._speedFlag)
                        {
                            _touchInfo._speedBeforePoint = convertedTouchInfo._position;
                            _touchInfo._speedEndTime = Time.realtimeSinceStartup;
                        }
                        else
                        {
                            _touchInfo._speedFlag = true;
                            _touchInfo._speedStartPoint = convertedTouchInfo._position;
                            _touchInfo._speedStartTime = Time.realtimeSinceStartup;
                            _touchInfo._speedBeforePoint = convertedTouchInfo._position;
                        }
                    }
                    break;
                case TouchPhase.Stationary:
                    _touchInfo._beforeX = convertedTouchInfo._position.x;
                    _touchInfo._beforeY = convertedTouchInfo._position.y;
                    _touchInfo._deltaTime = convertedTouchInfo._deltaTime;
                    // A pause stops the current fling measurement; the next qualifying move starts
                    // a new one.
                    _touchInfo._speedFlag = false;
                    break;
                case TouchPhase.Ended:
                    // Fling speed is the measured x distance over its real-time duration, e.g. 300
                    // units in 0.15 s gives 2000 units per second. A zero duration or a speed of
                    // 0.1 or less starts no fling, leaving the content to snap.
                    if (_touchInfo._speedFlag && _touchInfo._speedEndTime - _touchInfo._speedStartTime != 0)
                    {
                        float tempSpeed = (_touchInfo._speedBeforePoint.x - _touchInfo._speedStartPoint.x) / (_touchInfo._speedEndTime - _touchInfo._speedStartTime);
                        if (Mathf.Abs(tempSpeed) > 0.1f)
                        {
                            _scrollInfo._currentSpeed = tempSpeed;
                            _scrollInfo._nowMoving = true;
                        }
                    }
                    _scrollMoveTouch = false;
                    _touchInfo.Init();
                    break;
                // Unlike Ended, a cancel stops without starting any fling.
                case TouchPhase.Canceled:
                    _scrollMoveTouch = false;
                    _scrollInfo.Init();
                    _touchInfo.Init();
                    break;
            }
        }
    }


    /// <summary>
    /// True during a fling, an animated move (including a snap) or a drag that has passed the
    /// movement threshold.
    /// </summary>
    public bool NowScrollMoving()
    {
        if (_scrollInfo._nowMoving == true
            || _scrollAutoMoveInfo._isChanging == true || _scrollMoveTouch == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Level at the current x, truncated toward zero: with pitch 200, x = -330 gives 1. Returns -1
    /// while a fling runs; UpdateScroll's snap never sees that value, because it runs only when no
    /// fling is active.
    /// </summary>
    public int GetFocusedLevel()
    {
        if (_scrollInfo._nowMoving == false)
        {
            return (int)((_scrollRectRT.anchoredPosition3D.x * -1f) / (_buttonW + _buttonWGap));
        }
        return -1;
    }

    /// <summary>
    /// Animates to the given level over 0.3 s; a running fling takes priority in UpdateScroll until
    /// it stops.
    /// </summary>
    public void SetFocuseLevel(int level)
    {
        GoButtonPos(level, 0.3f);
    }

    public RectTransform GetRectTr()
    {
        return _scrollRectRT;
    }

    /// <summary>
    /// Fling state. Init stops the motion and sets the deceleration constant _friction to 2000, so
    /// every reset restores it.
    /// </summary>
    public struct ScrollInfo
    {
        public bool _nowMoving;
        public float _lenth;
        public float _currentSpeed;
        public float _currentOffset;
        public float _friction;

        public void Init()
        {
            _nowMoving = false;
            _lenth = 0f;
            _currentSpeed = 0f;
            _currentOffset = 0f;
            _friction = 2000f;
        }
    }
}
