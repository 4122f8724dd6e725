/*
 * Pans and zooms a map RectTransform inside a viewport from a one-finger drag, a two-finger pinch
 * and the mouse wheel, and keeps the viewport within bounds. Input callbacks set flags and
 * starting points that Update reads each frame to drag or pinch, while scroll zooms inside its own
 * callback. Both zoom paths switch at scale 0.7 between the map's own bounds and the war room's
 * bounds, fading clouds and changing zoom sensitivity. Public methods frame a point with or
 * without animation, show the whole map for the cloud event, follow a moving point and shake a
 * transform with Perlin noise.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class WorldMap : MonoBehaviour
{
    /// <summary>
    /// Negative, so the subtraction in OnMouseScroll makes a positive scroll raise the scale;
    /// halved on entering the war room and doubled on leaving it.
    /// </summary>
    [SerializeField] private float _zoomSpeed = -0.005f;
    [SerializeField] private float[] _xyMinMax = new float[4];
    private bool isPressed = false;
    private bool isZoom = false;
    private bool isWatchPosition = false;
    private float previousDistance = 0;
    /// <summary>
    /// Negative like _zoomSpeed, so fingers moving apart zoom in; halved and doubled by the war
    /// room switch, and replaced by SetPinchMultiplier.
    /// </summary>
    private float pinchMultiplier = -0.002f;
    private float _xCanvasSize, _yCanvasSize;
    /// <summary>
    /// True while the scale is below the 0.7 switch, when the war room is active and supplies the
    /// clamping bounds.
    /// </summary>
    private bool warRoomShow = false;
    [SerializeField] private Transform _tool;
    [SerializeField] private GameObject _bigMap;
    [SerializeField] private RectTransform _warRoom;
    [SerializeField] private RectTransform _centerChild, _viewport;
    private RectTransform _map;
    /// <summary>
    /// Cleared while a framing animation runs, so scroll and pinch zoom are ignored until it ends.
    /// </summary>
    private bool _premissionToZoom = true;
    /// <summary>
    /// While set, dragging and both kinds of zoom are ignored.
    /// </summary>
    private bool _cloudChaos = false;
    /// <summary>
    /// False right after a second finger goes down, so the first pinch frame only records the
    /// distance and does not compare it with a stale one.
    /// </summary>
    private bool _pinchInitialized = false;
    private PlayerInputActions _playerInputActions;
    private InputAction _fingerMovement;
    private InputAction _fingerPressed;
    private InputAction _secondFingerPressed;
    private InputAction _secondFingerMovement;
    private InputAction _mouseScroll;
    private Coroutine _watchPositionCoroutine;
    private Vector2 _fingerFirstPosition, _fingerPreviousPoint, _fingerPosition, _secondFingerPreviousPoint, _secondFingerPosition;
    private Vector3 _defaultPosition, _centerOfViewport;
    private RectTransform _rectTransform;
    private Vector2 _screenCenter;
    private Vector2 _defaultPivotPoint;
    private Camera _mainCamera;
    private float viewWidth, viewHeight;
    private Vector2 boundsMin, boundsMax;
    /// <summary>
    /// When set, OnEnable turns the component off again without hooking any input.
    /// </summary>
    private bool _tutorialBan = false;

    public static WorldMap instance;



    private void Awake()
    {
        // Only the first instance survives; any later copy destroys its whole GameObject at once.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
        _defaultPosition = transform.position;
        _playerInputActions = new PlayerInputActions();
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;
        _secondFingerPressed = _playerInputActions.Player.SecondFingerPressed;
        _secondFingerMovement = _playerInputActions.Player.SecondFingerMovement;
        _mouseScroll = _playerInputActions.Player.ScrollWheel;
        _mainCamera = Camera.main;
        // The map is this object's own RectTransform, so transform and _map move the same object.
        _map = GetComponent<RectTransform>();
        _screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        _defaultPivotPoint = _map.pivot;
        _mapCenterInitial = _map.position;
        // The bounds start as the map itself; the zoom code swaps them to the war room and back.
        _boundRectTransform = _map;
        _mapChangePoint = Mathf.Max((_viewport.rect.width / (_map.rect.height * 0.75f / _map.localScale.x)) + 0.1f, _viewport.rect.height / (_map.rect.height / _map.localScale.x) + 0.1f);
        _mapChangePoint *= 2f;
        // Smallest zoom: the larger of the viewport width over 0.75 × the war room height and the
        // viewport height over the war room height, each divided by the war room's scale and
        // padded by 0.1. Example: viewport 1080×1920 and war room height 2000 at scale 1 give
        // max(0.82, 1.06) = 1.06.
        _minScale = Mathf.Max((_viewport.rect.width / (_warRoom.rect.height * 0.75f / _warRoom.localScale.x)) + 0.1f, _viewport.rect.height / (_warRoom.rect.height / _warRoom.localScale.x) + 0.1f);
        Debug.Log("_minScale: " + _minScale);
        // Starts disabled, so Update and the input hooks stay off until other code enables the
        // component.
        enabled = false;
    }
    private float _minScale;
    private float _mapChangePoint;
    private void Start()
    {
        var canvasRect = UIManager.instance.GetCanvas().GetComponent<RectTransform>();
        viewWidth = canvasRect.rect.width;
        viewHeight = canvasRect.rect.height;

    }
    private RectTransform _boundRectTransform;
    private Vector2 _mapCenterInitial;


    private void OnEnable()
    {

        if (!_tutorialBan)
        {
            _playerInputActions.Enable();
            // Each finger's press and release come through started and canceled, and scroll comes
            // through performed.
            _fingerPressed.canceled += TouchReleased;
            _fingerPressed.started += TouchPressed;
            _secondFingerPressed.canceled += SecondTouchReleased;
            _secondFingerPressed.started += SecondTouchPressed;
            _mouseScroll.performed += OnMouseScroll;
            _centerOfViewport = Vector3.zero;
        }
        else
        {
            enabled = false;
        }
    }
    private void OnDisable()
    {
        if (!_tutorialBan)
        {
            // Unhooks the same handlers, under the same ban check as OnEnable, before disabling
            // the actions.
            _fingerPressed.canceled -= TouchReleased;
            _fingerPressed.started -= TouchPressed;
            _secondFingerPressed.canceled -= SecondTouchReleased;
            _secondFingerPressed.started -= SecondTouchPressed;
            _mouseScroll.performed -= OnMouseScroll;
            _playerInputActions.Disable();
        }
    }

    private void Update()
    {
        // A pinch takes priority; a one-finger drag runs only when no pinch is active and the
        // cloud event is not running.
        if (isZoom)
            HandlePinchZoom();
        else if (isPressed && !_cloudChaos)
        {
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();
            TutorialManager.instance.NextState(2);
            // Moves the map by the pointer's movement since the last frame and clamps it, then
            // stores the current point as the next frame's reference.
            transform.position -= new Vector3(_fingerPreviousPoint.x - _fingerPosition.x, _fingerPreviousPoint.y - _fingerPosition.y);
            ClampToBounds();
            _fingerPreviousPoint = _fingerPosition;
        }
    }
    private void TouchPressed(InputAction.CallbackContext context)
    {


        _fingerFirstPosition = _fingerMovement.ReadValue<Vector2>();
        _fingerPreviousPoint = _fingerFirstPosition;
        _fingerPosition = _fingerFirstPosition;
        isPressed = true;
        // Any touch stops the map following a soldier until StartMoveWithSoldier is called again.
        _playerCanceledMovingWithSoldier = true;
    }
    private void TouchReleased(InputAction.CallbackContext context)
    {
        Debug.Log("TouchReleased");
        isPressed = false;
        // A release counts as a map change only after a pinch or when the finger ends more than 2
        // pixels away on either axis. Example: a press at (100,100) and a release at (101,103)
        // differ by 3 in y and count, but a plain tap does not.
        if (isZoom ||
            _fingerFirstPosition.x - _fingerPosition.x > 2 ||
            _fingerFirstPosition.x - _fingerPosition.x < -2 ||
            _fingerFirstPosition.y - _fingerPosition.y > 2 ||
            _fingerFirstPosition.y - _fingerPosition.y < -2)
        {
            isZoom = false;
            WarsManager.instance.WorldMapChanged(true);
            // WarsManager.PremissinTrue runs 0.1 s after the change notice, through
            // PremissionTrue.
            StartCoroutine(PremissionTrue());
        }

    }
    private IEnumerator PremissionTrue()
    {
        yield return new WaitForSeconds(0.1f);

        WarsManager.instance.PremissinTrue();
    }
    private void SecondTouchPressed(InputAction.CallbackContext context)
    {
        _fingerPosition = _fingerMovement.ReadValue<Vector2>();
        _secondFingerPosition = _secondFingerMovement.ReadValue<Vector2>();
        // Records the starting gap between the fingers; HandlePinchZoom reads it again on its
        // first frame because _pinchInitialized is cleared.
        previousDistance = Vector2.Distance(_fingerPosition, _secondFingerPosition);
        _pinchInitialized = false;
        isZoom = true;
    }
    private void SecondTouchReleased(InputAction.CallbackContext context)
    {

    }

    private void OnMouseScroll(InputAction.CallbackContext context)
    {
        // Scroll zoom is refused during framing animations and during the cloud event.
        if (_premissionToZoom && !_cloudChaos)
        {
            float scrollValue = context.ReadValue<float>();
            if (Mathf.Abs(scrollValue) < 0.01f)
                return;
            TutorialManager.instance.NextState(3);
            // موقعیت ماوس در اسکرین
            Vector2 mousePos = Mouse.current.position.ReadValue();

            // آفست ماوس از مرکز مپ
            Vector2 localMousePos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_map, mousePos, null, out localMousePos);

            // scale فعلی
            float currentScale = _map.localScale.x;

            // Example: scale 1 and scroll 120 give 1 − 120 × (−0.005) = 1.6, and the result is
            // kept between _minScale and 3.3.
            float newScale = Mathf.Clamp(currentScale - scrollValue * _zoomSpeed, _minScale, 3.3f);

            // زوم حول نقطه‌ی موس
            Vector3 mouseWorldPosBeforeZoom = _map.TransformPoint(localMousePos);
            _map.localScale = Vector3.one * newScale;
            Vector3 mouseWorldPosAfterZoom = _map.TransformPoint(localMousePos);
            // Shifting the map by the point's world movement puts the content under the cursor
            // back where it was before the scale changed.
            _map.position += mouseWorldPosBeforeZoom - mouseWorldPosAfterZoom;
            // On crossing 0.7 upward from the war room, it leaves the war room only if the
            // viewport fits inside the scaled map. Otherwise it undoes the overshoot by setting
            // the scale back to 0.7 around the same cursor point.
            if (warRoomShow && newScale > 0.7f)
            {
                if (IsInSmallMap())
                {
                    warRoomShow = false;
                    _boundRectTransform = _map;
                    _warRoom.gameObject.SetActive(false);
                    CloudSpawner.instance.enabled = true;
                    CloudSpawner.instance.FadeInClouds(0.8f);
                    _zoomSpeed *= 2;
                }
                else
                {
                    Vector3 worldPointBefore = _map.TransformPoint(localMousePos);
                    _map.localScale = Vector3.one * 0.7f;
                    Vector3 worldPointAfter = _map.TransformPoint(localMousePos);
                    _map.position += worldPointBefore - worldPointAfter;
                }

            }
            else if (!warRoomShow && newScale < 0.7f)
            {
                // Dropping below 0.7 switches clamping to the war room rect, shows it, fades the
                // clouds out and halves the zoom speed, which the switch back doubles again.
                warRoomShow = true;
                _boundRectTransform = _warRoom;
                _warRoom.gameObject.SetActive(true);
                CloudSpawner.instance.FadeOutClouds(0.8f);
                _zoomSpeed /= 2;
            }
            // Clamps after the switch, so the check uses whichever bounds are now active.
            ClampToBounds();
            // Scroll reports the change with false; pinch and the drag release report it with
            // true.
            WarsManager.instance.WorldMapChanged(false);
        }
    }


    private void HandlePinchZoom()
    {
        if (_premissionToZoom && !_cloudChaos)
        {
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();
            _secondFingerPosition = _secondFingerMovement.ReadValue<Vector2>();
            float currentDistance = Vector2.Distance(_fingerPosition, _secondFingerPosition);
            if (_pinchInitialized == false)
            {
                previousDistance = currentDistance;
                _pinchInitialized = true;
            }
            else
            {

                float distanceDifference = currentDistance - previousDistance;
                // Changes under 0.01 are skipped without updating previousDistance, so slow finger
                // movement builds up until it passes the threshold.
                if (Mathf.Abs(distanceDifference) < 0.01f)
                    return;
                TutorialManager.instance.NextState(3);
                previousDistance = currentDistance;
                // نقطه مرکز بین دو انگشت
                Vector2 pinchCenter = (_fingerPosition + _secondFingerPosition) / 2f;
                Canvas canvas = UIManager.instance.GetCanvas();
                // A screen-space-overlay canvas converts screen points with a null camera; other
                // modes use the canvas camera.
                Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

                // تبدیل نقطه لمس به مختصات داخل RectTransform
                Vector3 worldPoint;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(_map, pinchCenter, cam, out worldPoint);
                Vector2 localPinchPoint = _map.InverseTransformPoint(worldPoint);


                // مقیاس فعلی
                float currentScale = _map.localScale.x;

                // مقیاس جدید
                float newScale = Mathf.Clamp(currentScale - distanceDifference * pinchMultiplier, _minScale, 2.7f);
                // Example: scale 1 → 1.1 at local point (100, 0) gives offset (−100, 0) × (−0.1) =
                // (10, 0). Subtracting it pulls that point back against its growth away from the
                // pivot. The pinch scale is capped at 2.7, below the scroll cap of 3.3.
                Vector3 offset = -localPinchPoint;
                offset *= (currentScale - newScale);
                _map.localScale = Vector3.one * newScale;
                _map.position -= offset;

                // This is the same 0.7 switch as scroll zoom, but it halves or doubles the pinch
                // multiplier, not the scroll speed.
                if (warRoomShow && newScale > 0.7f)
                {
                    if (IsInSmallMap())
                    {
                        warRoomShow = false;
                        _boundRectTransform = _map;
                        _warRoom.gameObject.SetActive(false);
                        CloudSpawner.instance.enabled = true;
                        CloudSpawner.instance.FadeInClouds(0.8f);
                        pinchMultiplier *= 2;
                    }
                    else
                    {
                        _map.localScale = Vector3.one * 0.7f;
                        // The map position was already moved by offset, so adding the offset back
                        // restores it.
                        _map.position += offset;
                    }
                }
                else if (!warRoomShow && newScale < 0.7f)
                {
                    warRoomShow = true;
                    _boundRectTransform = _warRoom;
                    _warRoom.gameObject.SetActive(true);
                    CloudSpawner.instance.FadeOutClouds(0.8f);
                    pinchMultiplier /= 2f;
                }
                ClampToBounds();
                WarsManager.instance.WorldMapChanged(true);
            }

        }
    }



    /// <summary>
    /// Takes the negated local position of the map, plus the viewport's y offset, as the view
    /// centre. It compares each viewport edge with half the bound rect scaled by the map's x scale
    /// and adds any overshoot to the local position. Example: viewport width 1000, bound width 2000
    /// at scale 1 and view centre x 600 put the right edge at 1100, 100 past 1000, so local x rises
    /// by 100. Only one side per axis is corrected, and the x scale serves both axes.
    /// </summary>
    private void ClampToBounds()
    {
        float cameraPositionX = -transform.localPosition.x;
        float cameraPositionY = -transform.localPosition.y + _viewport.localPosition.y;

        if (cameraPositionX + _viewport.rect.width / 2 > _map.localScale.x * _boundRectTransform.rect.width / 2)
        {
            _map.localPosition += new Vector3(cameraPositionX + (_viewport.rect.width / 2) - _map.localScale.x * _boundRectTransform.rect.width / 2, 0, 0);
        }
        else if (cameraPositionX - (_viewport.rect.width / 2) < -_map.localScale.x * _boundRectTransform.rect.width / 2)
        {
            _map.localPosition += new Vector3(cameraPositionX - (_viewport.rect.width / 2) + _map.localScale.x * _boundRectTransform.rect.width / 2, 0, 0);
        }

        if (cameraPositionY + (_viewport.rect.height / 2) > _map.localScale.x * _boundRectTransform.rect.height / 2)
        {
            _map.localPosition += new Vector3(0, cameraPositionY + (_viewport.rect.height / 2) - _map.localScale.x * _boundRectTransform.rect.height / 2, 0);
        }
        else if (cameraPositionY - (_viewport.rect.height / 2) < -_map.localScale.x * _boundRectTransform.rect.height / 2)
        {
            _map.localPosition += new Vector3(0, cameraPositionY - (_viewport.rect.height / 2) + _map.localScale.x * _boundRectTransform.rect.height / 2, 0);
        }
    }

    /// <summary>
    /// True only when all four viewport edges lie strictly inside the map rect at its current
    /// scale; it always tests the map, not the active bounds, and decides whether the war room can
    /// be left.
    /// </summary>
    private bool IsInSmallMap()
    {
        float cameraPositionX = -transform.localPosition.x;
        float cameraPositionY = -transform.localPosition.y + _viewport.localPosition.y;
        if (cameraPositionX + (_viewport.rect.width / 2) < _map.localScale.x * _map.rect.width / 2)
        {
            if (cameraPositionX - (_viewport.rect.width / 2) > -_map.localScale.x * _map.rect.width / 2)
            {
                if (cameraPositionY + (_viewport.rect.height / 2) < _map.localScale.x * _map.rect.height / 2)
                {
                    if (cameraPositionY - (_viewport.rect.height / 2) > -_map.localScale.x * _map.rect.height / 2)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }



    /// <summary>
    /// Starts an animated framing of watchPos at targetScale over 0.5 s, replacing any framing
    /// still running; the point is first lowered by 5% of the viewport's rect height.
    /// </summary>
    public void WatchPosition(Vector2 watchPos, float targetScale = 2.2f)
    {
        _premissionToZoom = false;
        // Stopping a running framing leaves _premissionToZoom false; the new animation sets it
        // again when it completes.
        if (_watchPositionCoroutine != null)
        {
            StopCoroutine(_watchPositionCoroutine);
        }
        _watchPositionCoroutine = StartCoroutine(WatchPositionAnimation(watchPos - new Vector2(0, _viewport.rect.height * 0.05f), targetScale, 0.5f));
    }

    /// <summary>
    /// Same framing as WatchPosition, but it keeps the current scale and uses the given duration.
    /// </summary>
    public void WatchWithoutScale(Vector2 watchPos, float duration)
    {
        _premissionToZoom = false;
        if (_watchPositionCoroutine != null)
        {
            StopCoroutine(_watchPositionCoroutine);
        }
        _watchPositionCoroutine = StartCoroutine(WatchPositionAnimation(watchPos - new Vector2(0, _viewport.rect.height * 0.05f), transform.localScale.x, duration));

    }

    /// <summary>
    /// Target position: the map moves by the gap from watchPos to the viewport, plus watchPos's
    /// offset from _centerChild times (initial − target) / initial scale, which offsets the shift
    /// from scaling. Example: scaling 1 → 2 gives a factor of −1, so a point 50 right of
    /// _centerChild adds −50. Position and scale lerp linearly and are then set exactly; a zero or
    /// negative duration skips the loop and snaps at once.
    /// </summary>
    public IEnumerator WatchPositionAnimation(Vector3 watchPos, float targetScale = 2.2f, float duration = 0.5f)
    {
        // گرفتن مقیاس و موقعیت اولیه
        float initialScale = transform.localScale.x;
        Vector3 initialPosition = transform.position;

        // محاسبه فاصله نسبت به موقعیت واقعی انگشت
        Vector3 distance = _viewport.position - watchPos;
        Vector3 scaleEffectPositionFix = watchPos - _centerChild.position;

        // محاسبه تغییر مقیاس برای تصحیح شیفت موقعیت
        float scaleDistance = (initialScale - targetScale) / initialScale;

        // محاسبه موقعیت هدف برای همگام‌سازی حرکت
        Vector3 targetPosition = initialPosition + distance + (scaleEffectPositionFix * scaleDistance);

        // ذخیره موقعیت شروع
        Vector3 startPosition = transform.position;

        // زمان سپری شده
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);  // محاسبه درصد پیشرفت

            // تغییر موقعیت بین نقاط شروع و پایان
            transform.position = Vector3.Lerp(startPosition, targetPosition, t);

            // تغییر مقیاس بین مقیاس‌ها با گام ثابت
            float currentScale = Mathf.Lerp(initialScale, targetScale, t);
            transform.localScale = Vector3.one * currentScale;

            yield return null;  // منتظر فریم بعدی می‌مانیم
        }

        // اطمینان از اینکه مقدار نهایی دقیقاً به مقدار هدف می‌رسد
        transform.position = targetPosition;
        transform.localScale = Vector3.one * targetScale;
        _premissionToZoom = true;  // فعال کردن دریافت زوم بعد از پایان انیمیشن
    }

    /// <summary>
    /// Applies the same framing maths at once, with no animation, and re-enables zoom.
    /// </summary>
    public void InstantWatchPosition(Vector3 watchPos, float targetScale = 2.2f)
    {
        float scale = transform.localScale.x;

        Vector3 distance = _viewport.position - watchPos;
        float distanceScale = (scale - targetScale) / scale;
        Vector3 scalePositionFix = watchPos - _centerChild.position;
        transform.position += distance;
        transform.localScale = Vector3.one * targetScale;
        transform.position += scalePositionFix * distanceScale;
        _premissionToZoom = true;
    }

    public void WatchOurCountry()
    {

    }

    /// <summary>
    /// Returns the viewport's rect size, not the canvas's.
    /// </summary>
    public Vector2 GetCanvasSize()
    {
        return new Vector2(_viewport.rect.width, _viewport.rect.height);
    }
    /// <summary>
    /// Sets x and y to mapScale and keeps z at 1, while the zoom code scales all three axes; it
    /// applies no clamping and no bound switch.
    /// </summary>
    public void SetMapScale(float mapScale)
    {
        _map.localScale = new Vector3(mapScale, mapScale, 1);
    }
    public float CurrentMapScale
    {
        get { return _map.localScale.x; }
    }

    /// <summary>
    /// If the text does not parse, TryParse leaves the result 0, and pinching then no longer
    /// changes the scale. Parsing uses the current culture.
    /// </summary>
    public void SetPinchMultiplier(string f)
    {
        float result;
        float.TryParse(f, out result);
        pinchMultiplier = result;
    }

    /// <summary>
    /// Blocks dragging and zooming, then animates over 2 s to the smallest scale at which the map
    /// still covers the viewport on both axes. Example: viewport 1920×1080 and map 3840×2700 give
    /// max(0.5, 0.4) = 0.5. Passing the map's own position as watchPos means the move comes only
    /// from the viewport gap and the scale offset.
    /// </summary>
    public void CloudChaosNeedsFullView()
    {
        _cloudChaos = true;
        float targetScale = Mathf.Max(_viewport.rect.width / _map.rect.width, _viewport.rect.height / _map.rect.height);
        if (_watchPositionCoroutine != null)
        {
            StopCoroutine(_watchPositionCoroutine);
        }
        _watchPositionCoroutine = StartCoroutine(WatchPositionAnimation(transform.position, targetScale, 2f));
    }

    /// <summary>
    /// Lifts the block set by CloudChaosNeedsFullView; it does not restore the earlier scale.
    /// </summary>
    public void CancelCloudChaosEvent()
    {
        _cloudChaos = false;
        WarsManager.instance.LookCenter(false);
    }

    /// <summary>
    /// Takes effect only at the next OnEnable or OnDisable.
    /// </summary>
    public void SetTutorialBan(bool b)
    {
        _tutorialBan = b;
    }
    private bool _playerCanceledMovingWithSoldier = false;
    /// <summary>
    /// Turns soldier following back on; any new touch turns it off again.
    /// </summary>
    public void StartMoveWithSoldier()
    {
        _playerCanceledMovingWithSoldier = false;
    }

    /// <summary>
    /// Moves the map opposite to moveStep so the view tracks a moving point, unless a touch has
    /// come since StartMoveWithSoldier.
    /// </summary>
    public void MoveWithSoldier(Vector3 moveStep)
    {
        if (!_playerCanceledMovingWithSoldier)
            transform.position -= moveStep;
    }

    /// <summary>
    /// Shakes any target's local position with Perlin noise on each axis from its own random seed.
    /// The noise is mapped from 0..1 to ±strength and scaled by a linear fade-in and fade-out.
    /// </summary>
    public IEnumerator ShakeTransform(Transform target, float duration, float strength, float frequency, float fadeInTime = 0f, float fadeOutTime = 0.2f)
    {
        Vector3 originalPosition = target.localPosition;
        float seedX = UnityEngine.Random.Range(0f, 1000f);
        float seedY = UnityEngine.Random.Range(0f, 1000f);

        float timer = 0f;
        while (timer < duration)
        {
            timer += Time.deltaTime;

            float intensityMultiplier = 1f;

            // فید این
            if (fadeInTime > 0f && timer < fadeInTime)
            {
                intensityMultiplier = timer / fadeInTime;
            }

            // فید اوت
            float fadeOutStart = duration - fadeOutTime;
            // Example: duration 1 and fadeOutTime 0.2 start the fade at 0.8; at timer 0.9 the
            // progress is 0.5 and the intensity halves.
            if (fadeOutTime > 0f && timer > fadeOutStart)
            {
                float fadeOutProgress = (timer - fadeOutStart) / fadeOutTime;
                intensityMultiplier *= (1f - fadeOutProgress);
            }

            float xOffset = (Mathf.PerlinNoise(seedX, timer * frequency) - 0.5f) * 2f * strength * intensityMultiplier;
            float yOffset = (Mathf.PerlinNoise(seedY, timer * frequency) - 0.5f) * 2f * strength * intensityMultiplier;

            target.localPosition = originalPosition + new Vector3(xOffset, yOffset, 0f);

            yield return null;
        }

        // The starting position is restored exactly, so the shake leaves no drift; stopping the
        // coroutine early skips this step.
        target.localPosition = originalPosition;
    }
}
