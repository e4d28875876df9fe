/*
 * Runs a recycling scroll list in which a small pool of button instances stands in for
 * _buttonTotalCount entries along one axis. The pool holds enough buttons for one viewport plus
 * two, and no more than the entries. Awake sizes the pool from the prefab and viewport. Start instantiates the pool under the
 * content view and lays out entries 0 onward. Every Update resizes the content if needed, measures
 * how far it moved, and moves buttons that left one edge to the opposite end of the visible range,
 * calling Reset with each button's new entry index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonScrollAreaMgr : MonoBehaviour {

    /// <summary>
    /// Caches a pooled button with its RectTransform and ButtonInScrollArea so per-frame code
    /// avoids repeated GetComponent calls.
    /// </summary>
    public struct ButtonObjectInfo
    {
        public GameObject button;
        public RectTransform rt;
        public ButtonInScrollArea buttonCtrl;
    }

    public GameObject _buttonPrefab;

    /// <summary>
    /// When true, entry 0 is shifted toward the viewport centre and the content gets extra length.
    /// </summary>
    public bool _centerStart;
    /// <summary>
    /// Gap before the first and after the last button along the scroll axis; _buttonGab is the gap
    /// between neighbours.
    /// </summary>
    public int _upDownGab;
    public int _buttonGab;
    public enum ScrollDirection
    {
        H,
        V
    }
    public ScrollDirection _direction;
    /// <summary>
    /// Number of logical entries; change it at runtime through SetButtonTotalCount so the content
    /// gets resized.
    /// </summary>
    public int _buttonTotalCount;

    public GameObject _scrollRect;
    private ScrollRect _scrollRectCtrl;
    private RectTransform _scrollRectRT;

    public GameObject _contentView;
    private RectTransform _contentViewRT;

    private bool _contentViewSet;
    private Vector2 _buttonSize;
    private int _screenButtonMaxCount;
    private ButtonObjectInfo[] _buttonObjectInfo;

    /// <summary>
    /// Entry range held by the pool. Start sets it to 0 through pool size minus one, and recycling
    /// moves both ends together, so entry k always sits in pool slot k % _screenButtonMaxCount.
    /// </summary>
    private int _buttonFirstIdx;
    private int _buttonLastIdx;

    private Vector3 _contentViewMoveOffset = Vector3.zero;
    private Vector3 _beforeContentViewPos;

    private void Awake()
    {
        _scrollRectCtrl = _scrollRect.GetComponent<ScrollRect>();
        if (_direction == ScrollDirection.H)
        {
            _scrollRectCtrl.horizontal = true;
            _scrollRectCtrl.vertical = false;
        }
        else
        {
            _scrollRectCtrl.horizontal = false;
            _scrollRectCtrl.vertical = true;
        }
        _scrollRectRT = _scrollRect.GetComponent<RectTransform>();
        _contentViewRT = _contentView.GetComponent<RectTransform>();

        var buttonRT = _buttonPrefab.GetComponent<RectTransform>();
        _buttonSize = new Vector2(buttonRT.rect.width, buttonRT.rect.height);
        // Adds two spare buttons beyond one page so partly visible buttons at both edges are
        // covered.
        _screenButtonMaxCount = GetButtonCountInPage() + 2;
    }

    // Use this for initialization
    void Start () {
        _buttonFirstIdx = 0;
        if (_screenButtonMaxCount > _buttonTotalCount)
            _screenButtonMaxCount = _buttonTotalCount;
        _buttonLastIdx = _screenButtonMaxCount - 1;
        bool isFirst = false;
        // The pool is instantiated only while the array is null; otherwise the existing instances
        // are repositioned and reset.
        if (_buttonObjectInfo == null)
        {
            isFirst = true;
            _buttonObjectInfo = new ButtonObjectInfo[_screenButtonMaxCount];
        }
        else
        {
            isFirst = false;
        }
        SetContentVewSize();
        for(int i = 0; i < _screenButtonMaxCount; ++i)
        {
            if(isFirst == true)
            {
                _buttonObjectInfo[i].button = Instantiate(_buttonPrefab, _contentView.transform);
                _buttonObjectInfo[i].rt = _buttonObjectInfo[i].button.GetComponent<RectTransform>();
                _buttonObjectInfo[i].buttonCtrl = _buttonObjectInfo[i].button.GetComponent<ButtonInScrollArea>();
            }
            _buttonObjectInfo[i].rt.anchoredPosition3D = GetButtonPositionInScrollArea(i);
            _buttonObjectInfo[i].buttonCtrl.Reset(i);
        }
        // Baseline for CheckContentViewMove, taken after the initial layout.
        _beforeContentViewPos = _contentViewRT.anchoredPosition3D;
	}

    // Update is called once per frame
    void Update () {
        // Content size is settled first because the layout and edge tests read the content rect;
        // movement is then measured before recycling uses it.
        SetContentVewSize();
        CheckContentViewMove();
        UpdateButtonPosition();
    }

    private void CheckContentViewMove()
    {
        _contentViewMoveOffset = _contentViewRT.anchoredPosition3D - _beforeContentViewPos;
        if(_direction == ScrollDirection.H)
        {
            // Motion under one unit on the scroll axis counts as none and the baseline is kept, so
            // slow drift accumulates until it passes one unit; only then does the baseline move.
            if(Mathf.Abs(_contentViewMoveOffset.x) < 1.0f)
            {
                _contentViewMoveOffset = Vector3.zero;
            }
            else
            {
                _beforeContentViewPos = _contentViewRT.anchoredPosition3D;
            }
        }
        else
        {
            if (Mathf.Abs(_contentViewMoveOffset.y) < 1.0f)
            {
                _contentViewMoveOffset = Vector3.zero;
            }
            else
            {
                _beforeContentViewPos = _contentViewRT.anchoredPosition3D;
            }
        }
    }

    public enum ButtonPositionInArea
    {
        Up,
        In,
        Down
    }

    private ButtonPositionInArea GetButtonPosition(int idx)
    {
        if(_direction == ScrollDirection.H)
        {
            // Adds half the content width to turn the centre-relative x into a left-edge offset,
            // plus the content scroll. A right edge below 0 means the button is past the leading
            // edge (Up); a left edge beyond the viewport width means it is past the trailing edge
            // (Down).
            if ((_buttonObjectInfo[idx].rt.anchoredPosition3D.x + (_buttonObjectInfo[idx].rt.rect.width * 0.5f) + (_contentViewRT.rect.width * 0.5f)) + _contentViewRT.anchoredPosition3D.x < 0.0f)
            {
                return ButtonPositionInArea.Up;
            }
            else if (((_buttonObjectInfo[idx].rt.anchoredPosition3D.x - (_buttonObjectInfo[idx].rt.rect.width * 0.5f) + (_contentViewRT.rect.width * 0.5f)) + _contentViewRT.anchoredPosition3D.x) > _scrollRectRT.rect.width)
            {
                return ButtonPositionInArea.Down;
            }
        }
        else if (_direction == ScrollDirection.V)
        {
            // Vertical y grows more negative downward. A bottom edge above 0 means the button
            // scrolled off the top (Up); a top edge deeper than the viewport height means it is
            // below the viewport (Down).
            if ((_buttonObjectInfo[idx].rt.anchoredPosition3D.y - (_buttonObjectInfo[idx].rt.rect.height * 0.5f) + _contentViewRT.anchoredPosition3D.y) > 0.0f)
            {
                return ButtonPositionInArea.Up;
            }
            else if ((
                -(_buttonObjectInfo[idx].rt.anchoredPosition3D.y + (_buttonObjectInfo[idx].rt.rect.height * 0.5f) + _contentViewRT.anchoredPosition3D.y)) > _scrollRectRT.rect.height
                )
            {
                return ButtonPositionInArea.Down;
            }
        }
        return ButtonPositionInArea.In;
    }

    private void UpdateButtonPosition()
    {
        // Nothing is updated or recycled on frames without counted movement.
        if (_contentViewMoveOffset == Vector3.zero) return;
        bool isUpMove = false;
        if (_direction == ScrollDirection.H)
        {
            if (_contentViewMoveOffset.x != 0.0f)
            {
                // Content moving left (or up, vertically) advances toward higher entries, so
                // isUpMove stays false.
                if (_contentViewMoveOffset.x < 0.0f) isUpMove = false;
                else isUpMove = true;
            }
        }
        else
        {
            if (_contentViewMoveOffset.y != 0.0f)
            {
                if (_contentViewMoveOffset.y > 0.0f) isUpMove = false;
                else isUpMove = true;
            }
        }
        // Every pooled button gets its signed distance from the viewport centre before any button
        // is moved.
        for (int i = 0; i < _buttonObjectInfo.Length; ++i)
        {
            _buttonObjectInfo[i].buttonCtrl.UpdatePositionFromScreenCenter(GetButtonPositionFromScreenCenter(i));
        }
        if (isUpMove == false)
        {
            // Walks the pool from the slot holding the first entry. Each button past the leading
            // edge becomes the entry after _buttonLastIdx, and the walk stops at the first visible
            // button or at the last entry. Example: with a pool of 6 showing 0–5, slot 0 scrolling
            // off becomes entry 6 and the range becomes 1–6.
            int i = _buttonFirstIdx;
            for (int j = i; j < i + _screenButtonMaxCount; ++j)
            {
                int resIdx = j % _screenButtonMaxCount;
                if(_buttonLastIdx >= _buttonTotalCount - 1)
                {
                    break;
                }
                if (GetButtonPosition(resIdx) == ButtonPositionInArea.Up)
                {
                    _buttonLastIdx++;
                    _buttonFirstIdx++;
                    ChangeButtonPosition(resIdx, _buttonLastIdx);
                }
                else break;
            }
        }
        else
        {
            // Mirrors the forward case from the slot of the last entry: buttons past the trailing
            // edge become the entry before _buttonFirstIdx, stopping at entry 0 or at the first
            // button still in view.
            int i = _buttonLastIdx;
            for (int j = i; j >= 0; --j)
            {
                int resIdx = j % _screenButtonMaxCount;
                if (_buttonFirstIdx <= 0)
                {
                    break;
                }
                if (GetButtonPosition(resIdx) == ButtonPositionInArea.Down)
                {
                    _buttonLastIdx--;
                    _buttonFirstIdx--;
                    ChangeButtonPosition(resIdx, _buttonFirstIdx);
                }
                else break;
            }
        }
    }

    /// <summary>
    /// Moves a pool slot to an entry's layout position and has the button refresh itself for that
    /// entry.
    /// </summary>
    public void ChangeButtonPosition(int buttonIdx, int positionIdx)
    {
        _buttonObjectInfo[buttonIdx].rt.anchoredPosition3D = GetButtonPositionInScrollArea(positionIdx);
        _buttonObjectInfo[buttonIdx].buttonCtrl.Reset(positionIdx);
    }

    /// <summary>
    /// Horizontal x is measured from the content centre; vertical y is measured downward from the
    /// content top, matching GetButtonPosition.
    /// </summary>
    public Vector3 GetButtonPositionInScrollArea(int idx)
    {
        if(_direction == ScrollDirection.H)
        {
            if(_centerStart)
            {
                // Adds half the viewport minus half a button, so entry 0 sits near the viewport
                // centre when the content is at its start (exactly there when _upDownGab is 0).
                return new Vector3((_scrollRectRT.rect.width * 0.5f) - (_buttonSize.x * 0.5f) - _contentViewRT.rect.width * 0.5f + _upDownGab + (_buttonSize.x * 0.5f) + ((_buttonSize.x + _buttonGab) * idx), 0.0f);
            }
            // Example: content 1000 wide, _upDownGab 20, button 200, _buttonGab 20 puts entry 0 at
            // -500+20+100 = -380 and entry 1 at -160.
            return new Vector3(-(_contentViewRT.rect.width * 0.5f) + _upDownGab + (_buttonSize.x * 0.5f) + ((_buttonSize.x + _buttonGab) * idx), 0.0f);
        }
        return new Vector3(0.0f, -(_upDownGab + (_buttonSize.y * 0.5f) + ((_buttonSize.y + _buttonGab) * idx)));
    }

    /// <summary>
    /// The horizontal result is 0 when the button's centre is at the viewport centre and grows
    /// positive to its right.
    /// </summary>
    public float GetButtonPositionFromScreenCenter(int buttonArrIdx)
    {
        if(_direction == ScrollDirection.H)
        {
            float centerDiff = (_buttonObjectInfo[buttonArrIdx].rt.anchoredPosition3D.x + (_contentViewRT.rect.width * 0.5f));
            centerDiff += _contentViewRT.anchoredPosition3D.x - (_scrollRectRT.rect.width * 0.5f);
            return centerDiff;
        }
        float centerDiffY = _buttonObjectInfo[buttonArrIdx].rt.anchoredPosition3D.y;
        centerDiffY += _contentViewRT.anchoredPosition3D.y + (_scrollRectRT.rect.height * 0.5f);
        return centerDiffY;
    }

    public int GetButtonCountInPage()
    {
        float buttonPitch = 0;
        float scrollAreaSize = 0;
        if(_direction == ScrollDirection.H)
        {
            buttonPitch = _buttonSize.x + _buttonGab;
            scrollAreaSize = _scrollRectRT.rect.width;
        }
        else
        {
            buttonPitch = _buttonSize.y + _buttonGab;
            scrollAreaSize = _scrollRectRT.rect.height;
        }
        // Example: viewport 800, button 200, gap 20 gives 800/220 = 3.6, truncated to 3, plus one
        // for a partial button makes 4, so Awake builds a pool of 6.
        return (int)(scrollAreaSize / buttonPitch) + 1;
    }

    /// <summary>
    /// Runs only while _contentViewSet is false: once at start and again after SetButtonTotalCount
    /// changes the count.
    /// </summary>
    public void SetContentVewSize()
    {
        if (_contentViewSet == false)
        {
            float buttonLength = 0;
            if (_direction == ScrollDirection.H)
            {
                buttonLength = _buttonSize.x;
            }
            else
            {
                buttonLength = _buttonSize.y;
            }
            // Edge gaps at both ends, gaps between neighbours, and the buttons: 10 buttons of 200
            // with both gaps 20 give 40 + 180 + 2000 = 2220.
            float totalSize = (_upDownGab * 2) + (_buttonGab * (_buttonTotalCount - 1)) + (buttonLength * _buttonTotalCount);
            if(_centerStart == true)
            {
                // Extra length lets entries at the ends be scrolled toward the viewport centre.
                totalSize += ((_direction == ScrollDirection.H ? _scrollRectRT.rect.width : _scrollRectRT.rect.height) - (buttonLength));
            }
            if(_direction == ScrollDirection.H)
            {
                // The content only grows; a larger size already set in the layout is kept.
                if (_contentViewRT.rect.width < totalSize)
                {
                    _contentViewRT.sizeDelta = new Vector2(totalSize, _contentViewRT.rect.height);
                }
            }
            else
            {
                if (_contentViewRT.rect.height < totalSize)
                {
                    _contentViewRT.sizeDelta = new Vector2( _contentViewRT.rect.width, totalSize);
                }
            }

            _contentViewSet = true;
        }
    }

    /// <summary>
    /// Only stores the count and marks the size for recalculation on the next Update; the pool and
    /// entry range stay as they are.
    /// </summary>
    public void SetButtonTotalCount(int count)
    {
        if(_buttonTotalCount != count)
        {
            _buttonTotalCount = count;
            _contentViewSet = false;
        }
    }
}
