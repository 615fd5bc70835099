/*
 * Turns mouse drags, finger swipes, arrow keys and automatic movers into LogicalInput events and
 * cell-selection events that other code subscribes to through static delegates. Update reads Unity
 * input each frame and keeps one InputBuffer per active pointer in l_buffers, keyed by "-1" for
 * the mouse or by the finger ID. AddOrUpdateFrameBuffer fires a swipe while the pointer is still
 * down, and RemoveFrameBufferAt gets one more chance on release. Both remove the buffer once they
 * fire, so each press yields at most one swipe. LateUpdate feeds random or AI moves about once a
 * second when the debug flags are on.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Ixnonia;


public class InputController : MonoBehaviour {

    // ========================================================================
    // DATA Structure
    [System.Serializable]
    public class InputBuffer {

        // Both
        public string ID;
        /// <summary>
        /// Screen position, in pixels, where the pointer first created this buffer; later distances
        /// and directions are measured from it.
        /// </summary>
        public Vector2 v2_start;
        /// <summary>
        /// Time.time when the buffer was created; f_currentTime is refreshed on every later update.
        /// </summary>
        public float f_startTime;
        public float   f_currentTime;

        // Drag
        public List<Vector2> l_frames = new List<Vector2>();
    }

    // ========================================================================
    // DATA
    public static Action OnAnyInput;
    /// <summary>
    /// Raised with a direction and Time.time for swipes, for arrow keys outside cell selection, and
    /// for stress-test and auto moves.
    /// </summary>
    public static Action<LogicalInput> OnInput;
    public static Action<int, int> OnCellSelected;
    /// <summary>
    /// Raised instead of OnInput when an arrow key is pressed while b_selectingCell is true.
    /// </summary>
    public static Action<MoveDirection> OnCellSelected_Movement;

    /// <summary>
    /// In two-cell mode SelectedCell fills and toggles both selected-cell fields; otherwise it only
    /// raises OnCellSelected.
    /// </summary>
    [Space(20)]
    public bool b_selectingCell = false;
    public bool b_selectingTwoCells = false;

    /// <summary>
    /// One buffer per pointer that is currently pressed and has not yet produced a swipe.
    /// </summary>
    public List<InputBuffer> l_buffers = new List<InputBuffer>();
    /// <summary>
    /// IDs of the pointers that refreshed their buffer in the current frame; Update drops any
    /// buffer whose ID is missing here.
    /// </summary>
    public List<string> l_frameBuffers = new List<string> ();

    /// <summary>
    /// (-1, -1) marks an empty selection slot, because SelectedCell treats that value as free.
    /// </summary>
    public Vector2 v2_selectedCell_1 = new Vector2(-1, -1);
    public Vector2 v2_selectedCell_2 = new Vector2(-1, -1);

    /// <summary>
    /// When set, Update returns before clearing l_frameBuffers, so the buffers stay as they are
    /// until detection resumes.
    /// </summary>
    public static bool d_disableDetection = false;


    public static bool d_autoInput_ai = false;
    public static bool d_autoInput_random = false;
    /// <summary>
    /// Fractional second seen by the previous LateUpdate. It starts at -1, so nothing fires on the
    /// first frame, because a fraction is never below -1.
    /// </summary>
    private float f_timer = -1;

    // ========================================================================
    // ====================================
    public static InputController Instance { get; private set; }
    /// <summary>
    /// Swipe distance in centimetres, read on each access from the player's sensitivity setting.
    /// </summary>
    public float f_triggering_cm {
        get {
            return PlayerData.Instance.f_sen;
        }
    }
    /// <summary>
    /// Release threshold; it reads the same sensitivity value as the in-drag threshold.
    /// </summary>
    public float f_triggering_remove_cm {
        get {
            return PlayerData.Instance.f_sen;
        }
    }

    /// <summary>
    /// Cached copy of the threshold and its square, so the squared length can be compared without a
    /// square root.
    /// </summary>
    private float _f_triggering_cm = 0;
    private float _f_triggering_cm2 = 0;

    private float _f_triggering_remove_cm = 0;
    private float _f_triggering_remove_cm2 = 0;

    // ========================================================================
    // METHODS

    public void AddOrUpdateFrameBuffer(string _ID, Vector2 _v2)
    {
        // Finds the buffer for this pointer. A new one records its start point and also gets that
        // point as its first frame, so the first call measures zero distance.
        InputBuffer _inputBuffer = l_buffers.Find((__x) => { return __x.ID == _ID; });

        // If there is no buffer with that _ID
        if (_inputBuffer == null)
        {
            _inputBuffer = new InputBuffer()
            {
                ID = _ID,
                v2_start = _v2,
                f_startTime = Time.time
            };
            l_buffers.Add(_inputBuffer);

            if (OnAnyInput != null)
                OnAnyInput();
        }

        // Otherwise, update, check, and then remove it
        _inputBuffer.f_currentTime = Time.time;
        _inputBuffer.l_frames.Add(_v2);

        // The distance is measured from the start to the most recent frame.
        Vector2 _furthest = _inputBuffer.l_frames [_inputBuffer.l_frames.Count - 1];

        // Both points are converted from pixels to centimetres, so the threshold stays in physical
        // units.
        Vector2 _start_cm = new Vector2(Ixnonia.Utils.Pixel2CM(_inputBuffer.v2_start.x), Ixnonia.Utils.Pixel2CM(_inputBuffer.v2_start.y));
        Vector2 _furthest_cm = new Vector2(Ixnonia.Utils.Pixel2CM(_furthest.x), Ixnonia.Utils.Pixel2CM(_furthest.y));

        // The square is recomputed only when the sensitivity setting changes.
        if (_f_triggering_cm != f_triggering_cm)
        {
            _f_triggering_cm = f_triggering_cm;
            _f_triggering_cm2 = _f_triggering_cm * _f_triggering_cm;
        }

        // If the distance reaches the triggering threshold
        if (Vector2.SqrMagnitude(_start_cm - _furthest_cm) >= _f_triggering_cm2)
        {
            // The direction uses the raw pixel delta, not the centimetre values.
            Vector2 _direction = _furthest - _inputBuffer.v2_start;

            LogicalInput _logicalInput = new LogicalInput();
            _logicalInput.time = Time.time;

            // Each quadrant of the delta picks one direction: +x+y RIGHT, +x-y DOWN, -x+y UP, -x-y
            // LEFT. A delta of exactly zero on either axis matches no branch, so the method
            // returns and keeps the buffer.
            if (_direction.x > 0 && _direction.y > 0) {
                _logicalInput.direction = MoveDirection.RIGHT;
            } else if (_direction.x > 0 && _direction.y < 0) {
                _logicalInput.direction = MoveDirection.DOWN;
            } else if (_direction.x < 0 && _direction.y > 0) {
                _logicalInput.direction = MoveDirection.UP;
            } else if (_direction.x < 0 && _direction.y < 0) {
                _logicalInput.direction = MoveDirection.LEFT;
            }
            else {
                return;
            }

            // Removing the buffer ends the gesture. In later frames Update finds no buffer for
            // this ID and the press is not a new one, so the same press cannot swipe again.
            l_buffers.RemoveAll((__x) => { return __x.ID == _ID; });

            if (OnInput != null)
                OnInput(_logicalInput);
        }
    }

    /// <summary>
    /// Called on mouse-up or touch end/cancel. It measures from the start point to the release
    /// position, not to the last stored frame. If the threshold is not met, the buffer is left
    /// here, and Update prunes it in the same frame.
    /// </summary>
    public void RemoveFrameBufferAt(string _ID, Vector2 _v2)
    {
        InputBuffer _inputBuffer = null;
        // The search runs from the end and takes the first buffer whose ID matches.
        for (int i = l_buffers.Count - 1; i >= 0; i--) {
            if (l_buffers [i].ID == _ID) {
                _inputBuffer = l_buffers [i];
                break;
            }
        }
        if (_inputBuffer == null)
            return;

        Vector2 _start_cm = new Vector2(Ixnonia.Utils.Pixel2CM(_inputBuffer.v2_start.x), Ixnonia.Utils.Pixel2CM(_inputBuffer.v2_start.y));
        Vector2 _end_cm = new Vector2(Ixnonia.Utils.Pixel2CM(_v2.x), Ixnonia.Utils.Pixel2CM(_v2.y));

        if (_f_triggering_remove_cm != f_triggering_remove_cm)
        {
            _f_triggering_remove_cm = f_triggering_remove_cm;
            _f_triggering_remove_cm2 = _f_triggering_remove_cm * _f_triggering_remove_cm;   
        }

        // If the distance reaches the triggering threshold
        if (Vector2.SqrMagnitude(_start_cm - _end_cm) >= _f_triggering_remove_cm2)
        {
            Vector2 _direction = _v2 - _inputBuffer.v2_start;

            LogicalInput _logicalInput = new LogicalInput();
            _logicalInput.time = Time.time;

            // Same quadrant mapping as in AddOrUpdateFrameBuffer; a delta that is zero on one axis
            // yields no input.
            if (_direction.x > 0 && _direction.y > 0) {
                _logicalInput.direction = MoveDirection.RIGHT;
            } else if (_direction.x > 0 && _direction.y < 0) {
                _logicalInput.direction = MoveDirection.DOWN;
            } else if (_direction.x < 0 && _direction.y > 0) {
                _logicalInput.direction = MoveDirection.UP;
            } else if (_direction.x < 0 && _direction.y < 0) {
                _logicalInput.direction = MoveDirection.LEFT;
            }
            else {
                return;
            }

            l_buffers.RemoveAll((__x) => { return __x.ID == _ID; });

            if (OnInput != null)
                OnInput(_logicalInput);
        }
    }

    // ========================================================================
    // SELECT CELLS
    public void SelectCells(bool _b)
    {    
        b_selectingCell = _b;
    }

    /// <summary>
    /// Both slots are cleared whether two-cell mode is being switched on or off.
    /// </summary>
    public void SelectTwoCells(bool _b)
    {
        v2_selectedCell_1 = new Vector2 (-1, -1);
        v2_selectedCell_2 = new Vector2 (-1, -1);
        b_selectingTwoCells = _b;
    }

    public void addListeners() {
    }

    public void removeListeners() {
     
    }

    public void Select00()
    {
        SelectedCell(0, 0);
    }

    public void Select01()
    {
        SelectedCell(0, 1);
    }

    public void Select02()
    {
        SelectedCell(0, 2);
    }

    public void Select03()
    {
        SelectedCell(0, 3);
    }

    public void Select10()
    {
        SelectedCell(1, 0);
    }

    public void Select11()
    {
        SelectedCell(1, 1);
    }

    public void Select12()
    {
        SelectedCell(1, 2);
    }

    public void Select13()
    {
        SelectedCell(1, 3);
    }

    public void Select20()
    {
        SelectedCell(2, 0);
    }

    public void Select21()
    {
        SelectedCell(2, 1);
    }

    public void Select22()
    {
        SelectedCell(2, 2);
    }

    public void Select23()
    {
        SelectedCell(2, 3);
    }

    public void Select30()
    {
        SelectedCell(3, 0);
    }

    public void Select31()
    {
        SelectedCell(3, 1);
    }

    public void Select32()
    {
        SelectedCell(3, 2);
    }

    public void Select33()
    {
        SelectedCell(3, 3);
    }

    /// <summary>
    /// Example in two-cell mode with slot 1 at (0,0) and slot 2 at (1,2): picking (0,0) clears slot
    /// 1, and picking (3,3) sets slot 1 to (3,3) and clears slot 2. A free slot 1 is filled before
    /// slot 2.
    /// </summary>
    public void SelectedCell(int _x, int _y)
    {
        if (b_selectingTwoCells)
        {
            if (v2_selectedCell_1 == new Vector2(_x, _y))
            {
                v2_selectedCell_1 = new Vector2 (-1, -1);
            }
            else if (v2_selectedCell_2 == new Vector2(_x, _y))
            {
                v2_selectedCell_2 = new Vector2 (-1, -1);
            }
            else if (v2_selectedCell_1 == new Vector2 (-1, -1))
            {
                v2_selectedCell_1 = new Vector2(_x, _y);
            }
            else if (v2_selectedCell_2 == new Vector2 (-1, -1))
            {
                v2_selectedCell_2 = new Vector2(_x, _y);
            }
            else
            {
                v2_selectedCell_1 = new Vector2(_x, _y);
                v2_selectedCell_2 = new Vector2 (-1, -1);
            }
        }

        // The event is raised for every pick, whether or not two-cell mode is on.
        if (OnCellSelected != null)
            OnCellSelected(_x, _y);
    }


    // ========================================================================
    // Use this for initialization
    void Awake () {
        Instance = this;
        // Touches are then no longer reported as mouse events, so one finger does not build both a
        // "-1" buffer and a finger buffer.
        Input.simulateMouseWithTouches = false;
    }

    void Start () {
        addListeners();
    }
    void OnDestroy() {
        removeListeners();
        // Cleared here so other code does not reach this destroyed component through Instance.
        Instance = null;
    }

    // Update is called once per frame
    void Update () {

        if (d_disableDetection)
        {
            return;
        }

        // Cleared each frame before any early return, so on frames that leave early nothing is
        // refreshed and no pruning runs.
        l_frameBuffers.Clear();

        // Pointer and keyboard input, and the stress-test moves, are handled only during play,
        // while the game and UI allow it and a game view is shown.
        if (GameController.Instance.m_state != GameState.Playing ||
            GameController.Instance.AllowInput() == false ||
            UIController.Instance.CanClick() == false ||
            (UIController.Instance.currentViewEnum != UIView.Game &&
            UIController.Instance.currentViewEnum != UIView.Game_mp)) 
        {
            return;
        }

        if (Input.GetMouseButton(0))
        {
            // A press continues only if it started this frame or still has a live buffer, so
            // presses that already swiped or began over a collider are ignored.
            if (Input.GetMouseButtonDown(0) == true || l_buffers.Find((__x) => { return __x.ID == "-1"; }) != null)
            {
                // First frame
                if (Input.GetMouseButtonDown(0) == true)
                {
                    // A press whose ray from the UI camera hits any collider does not start a
                    // buffer, which leaves that press to whatever it hit.
                    Ray _ray = UICamera.mainCamera.ScreenPointToRay(Input.mousePosition);

                    if (!Physics.Raycast(_ray))
                    {
                        l_frameBuffers.Add("-1");
                        AddOrUpdateFrameBuffer("-1", Input.mousePosition);
                    }
                }
                // Other frames
                else
                {
                    l_frameBuffers.Add("-1");
                    AddOrUpdateFrameBuffer("-1", Input.mousePosition);
                }
            }
        }
    
        // Release is checked before pruning below; on the release frame the "-1" ID was not
        // refreshed, yet its buffer still exists here for the final check.
        if (Input.GetMouseButtonUp(0))
        {
            RemoveFrameBufferAt("-1", Input.mousePosition);
        }

        // ...........................................................
        for (int i = 0; i < Input.touchCount; i++) {

            Touch _touch = Input.GetTouch(i);
            string _id = _touch.fingerId.ToString();

            // Touches follow the same rules as the mouse, keyed by finger ID.
            if (_touch.phase == TouchPhase.Began || _touch.phase == TouchPhase.Moved || _touch.phase == TouchPhase.Stationary) 
            {
                if (_touch.phase == TouchPhase.Began ||
                    l_buffers.Find((__x) => { return __x.ID == _id; }) != null)
                {
                    // First frame
                    if (_touch.phase == TouchPhase.Began)
                    {
                        Ray _ray = UICamera.mainCamera.ScreenPointToRay(_touch.position);

                        if (!Physics.Raycast(_ray))
                        {
                            l_frameBuffers.Add(_id);
                            AddOrUpdateFrameBuffer(_id, _touch.position);
                        }
                    }
                    // Other frames
                    else
                    {
                        l_frameBuffers.Add(_id);
                        AddOrUpdateFrameBuffer(_id, _touch.position);
                    }
                }
            }
            if (_touch.phase == TouchPhase.Ended || _touch.phase == TouchPhase.Canceled) 
            {
                RemoveFrameBufferAt (_touch.fingerId.ToString(), _touch.position);
            }
        }

        // Buffers of pointers not seen this frame are dropped, including those whose release did
        // not reach the threshold.
        for (int i = l_buffers.Count -1; i >= 0; i--) {
            if (!l_frameBuffers.Contains(l_buffers [i].ID)) {
                l_buffers.RemoveAt(i);
            }
        }

        // The else-if chain handles one arrow key per frame, checked in the order Up, Down, Left,
        // Right.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            if (b_selectingCell)
            {
                if (OnCellSelected_Movement != null)
                    OnCellSelected_Movement(MoveDirection.UP);
            }
            else
            {
                LogicalInput _logicalInput = new LogicalInput();
                _logicalInput.direction = MoveDirection.UP;
                _logicalInput.time = Time.time;

                if (OnInput != null)
                    OnInput(_logicalInput);
            }
            // OnAnyInput fires for an arrow key in either mode.
            if (OnAnyInput != null)
                OnAnyInput();
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            if (b_selectingCell)
            {
                if (OnCellSelected_Movement != null)
                    OnCellSelected_Movement(MoveDirection.DOWN);
            }
            else
            {
                LogicalInput _logicalInput = new LogicalInput();
                _logicalInput.direction = MoveDirection.DOWN;
                _logicalInput.time = Time.time;

                if (OnInput != null)
                    OnInput(_logicalInput);
            }
            if (OnAnyInput != null)
                OnAnyInput();
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            if (b_selectingCell)
            {
                if (OnCellSelected_Movement != null)
                    OnCellSelected_Movement(MoveDirection.LEFT);
            }
            else
            {
                LogicalInput _logicalInput = new LogicalInput();
                _logicalInput.direction = MoveDirection.LEFT;
                _logicalInput.time = Time.time;

                if (OnInput != null)
                    OnInput(_logicalInput);
            }
            if (OnAnyInput != null)
                OnAnyInput();
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            if (b_selectingCell)
            {
                if (OnCellSelected_Movement != null)
                    OnCellSelected_Movement(MoveDirection.RIGHT);
            }
            else
            {
                LogicalInput _logicalInput = new LogicalInput();
                _logicalInput.direction = MoveDirection.RIGHT;
                _logicalInput.time = Time.time;
    

                if (OnInput != null)
                    OnInput(_logicalInput);
            }
            if (OnAnyInput != null)
                OnAnyInput();
        }
        // ..............................................
        // AI (Stress Test)
        if (DebugOptions.b_stressTest && GameController.Instance.m_state == GameState.Playing && 
            GameController.Instance.gc_tileMap.f_timer <= 0) {

            MoveDirection _nextBestMove = GameController.Instance.gc_ai.GetNextBestMove (GameController.Instance.gc_tileMap.self_tileMap, 0, 2, null);
            LogicalInput _logicalInput = new LogicalInput();
            _logicalInput.direction = _nextBestMove;
            _logicalInput.time = Time.time;

            if (OnInput != null)
                OnInput(_logicalInput);

        }
    }

    /// <summary>
    /// Runs without the play-state checks in Update, whenever an auto-input flag is set.
    /// </summary>
    void LateUpdate () {
        if ((d_autoInput_ai || d_autoInput_random))
        {
            // The fraction of unscaled fixed time drops below its last value when it wraps past a
            // whole second. For example, 0.98 followed by 0.01 fires once, about once per second.
            if ((Time.fixedUnscaledTime % 1) < f_timer)
            {
                // Random input wins if both flags are set.
                if (d_autoInput_random)
                {
                    // Range with integer bounds excludes 4, so the values 0 to 3 are cast to a
                    // direction.
                    MoveDirection _moveDirection = (MoveDirection)UnityEngine.Random.Range(0, 4);
                    LogicalInput _logicalInput = new LogicalInput();
                    _logicalInput.direction = _moveDirection;
                    _logicalInput.time = Time.time;

                    if (OnInput != null)
                        OnInput(_logicalInput);
                }
                else if (d_autoInput_ai)
                {
                    MoveDirection _nextBestMove = GameController.Instance.gc_ai.GetNextBestMove(GameController.Instance.gc_tileMap.self_tileMap, 0, 2, null);
                    LogicalInput _logicalInput = new LogicalInput();
                    _logicalInput.direction = _nextBestMove;
                    _logicalInput.time = Time.time;

                    if (OnInput != null)
                        OnInput(_logicalInput);
                }
            }
            // The fraction is saved every frame while a flag is set, ready for the next wrap
            // check.
            f_timer = (Time.fixedUnscaledTime % 1);
        }
    }

    [ContextMenu("Debug")]
    void d_debug () {
        
    }
}
