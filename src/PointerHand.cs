/*
 * Moves a UI hand that points at a target rect and taps it once it arrives. Each frame, Update
 * turns the hand toward the target as seen from the map viewport's centre. It then either walks
 * the hand onto the target and starts the tap animation, or, for a map target far from the centre,
 * swings it back and forth along that direction. SetTarget resets this state and must run before
 * the first Update, because Update reads the target's position. PlayRipple animates a shared
 * material on its own coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public class PointerHand : MonoBehaviour
{
    [SerializeField] private RectTransform _mapViewport;

    [SerializeField] private float moveSpeed = 10f;
    [SerializeField] private float backForthSpeed = 2f;
    [SerializeField] private Material rippleMat;
    [SerializeField] private float duration = 0.6f;
    private Coroutine current;

    float t = 0f;
    private float _radius;
    private Vector2 centerScreen;
    private RectTransform _pointer;
    private Vector2 _rectSize;
    private bool _isTargetInMap = false;
    private bool _reachedTheTarget = false;
    private bool _isTapping = false;
    private RectTransform _target;
    private Animator _animator;
    private Vector2 _defaultPosition;
    private Vector2 _adjusmentOutsideCircle;

    public static PointerHand instance;
    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;

        _pointer = GetComponent<RectTransform>();
        _animator = GetComponent<Animator>();
        _defaultPosition = _pointer.position;

    }

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        _rectSize = new Vector2(_mapViewport.rect.width, _mapViewport.rect.height);
        // The radius is an eighth of the viewport's shorter side. For 800×600 this gives 75, so
        // map targets beyond 300 times the canvas scale factor from the centre switch to swinging.
        _radius = Mathf.Min(_rectSize.x, _rectSize.y) / 8f;
        centerScreen = _mapViewport.position;
        // The difference between the left and right (bottom and top) anchor margins, times the
        // size; it is added to the local position computed in MoveOutsideCircle.
        _adjusmentOutsideCircle = new Vector2((_mapViewport.anchorMin.x - (1f - _mapViewport.anchorMax.x)) * _mapViewport.rect.width, (_mapViewport.anchorMin.y - (1f - _mapViewport.anchorMax.y)) * _mapViewport.rect.height);
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 targetScreen = RectTransformUtility.WorldToScreenPoint(null, _target.position);
        float distance = Vector2.Distance(targetScreen, centerScreen);
        Vector2 dir = (targetScreen - centerScreen).normalized;

        // Subtracting 90 degrees makes the pointer's local up axis point along dir; a target
        // straight to the right gives 0 - 90 = -90.
        float pointerAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;

        _pointer.rotation = Quaternion.Euler(0f, 0f, pointerAngle);

        if (_isTargetInMap == false || distance < _radius * 4 * UIManager.instance.GetCanvas().scaleFactor)
        {
            MoveInsideCircle(targetScreen);
        }
        else
        {
            _reachedTheTarget = false;
            MoveOutsideCircle(dir);
        }
    }

    private void MoveInsideCircle(Vector2 targetScreen)
    {
        // Once the target is reached, the hand snaps to it every frame and so follows it if it
        // moves; isTap is set only on the first such frame.
        if (_reachedTheTarget)
        {
            _pointer.position = _target.position;
            if (_isTapping == false)
            {
                _animator.SetBool("isTap", true);
                _isTapping = true;
            }
        }
        else
        {
            _isTapping = false;
            Vector2 currentPos = _pointer.position;
            _pointer.position = Vector2.MoveTowards(currentPos, targetScreen, moveSpeed * Time.deltaTime * UIManager.instance.GetCanvas().scaleFactor);
            if (_pointer.position == _target.position)
            {
                _reachedTheTarget = true;
            }
        }
    }

    private void MoveOutsideCircle(Vector2 dir)
    {
        Vector2 current = _pointer.position;
        if (_isTapping)
        {
            _animator.SetBool("isTap", false);
            _isTapping = false;
        }
        // This field is never reset, so the swing phase carries over between targets.
        t += Time.deltaTime * backForthSpeed * UIManager.instance.GetCanvas().scaleFactor;

        // The offset grows with the horizontal part of dir on wide viewports. For 800×600, radius
        // 75 and dir (1,0), offsetX is 100 + 187.5 = 287.5, so the hand swings between 287.5 and
        // 362.5 from the centre as sin(t) runs from -1 to 1.
        float offsetX = Mathf.Abs(dir.x * ((_rectSize.x - _rectSize.y) / 2));
        offsetX += _radius * 2.5f;
        float max = _radius + offsetX;
        float min = offsetX;
        float mapped = (Mathf.Sin(t) + 1f) * 0.5f;
        float distance = Mathf.Lerp(min, max, mapped);

        _pointer.localPosition = dir * distance + _adjusmentOutsideCircle;
    }

    /// <summary>
    /// Clears the tap and ripple state. When the target is on screen, it pulls the hand to within
    /// its own height of the target along the line between them: a distance of 300 with a height of
    /// 100 scales the offset by 1/3 and leaves the hand 100 units away.
    /// </summary>
    public void SetTarget(RectTransform tar, bool isInMap)
    {
        _animator.SetBool("isTap", false);
        rippleMat.SetFloat("_Fade", 0f);
        _reachedTheTarget = false;
        _target = tar;
        _isTargetInMap = isInMap;

        Vector2 targetScreen = RectTransformUtility.WorldToScreenPoint(null, _target.position);

        if (targetScreen.x > 0 && targetScreen.x < Screen.width && targetScreen.y > 0 && targetScreen.y < Screen.height)
        {
            // Moves the hand one unit up so that it starts just off the target rather than on it.
            if (_pointer.position == _target.position) _pointer.position += Vector3.up;

            float distance = Vector2.Distance(_pointer.position, _target.position);
            if (distance > _pointer.rect.height)
            {
                _pointer.position = _target.position + (_pointer.position - _target.position) * (_pointer.rect.height / distance);
            }
        }
    }

    public void PlayRipple()
    {
       
        rippleMat.SetVector("_Center", new Vector2(0.5f, 0.5f));


        // Stops any running ripple, and any other coroutine on this component, so repeated calls
        // restart the ripple from radius 0.
        StopAllCoroutines();
        StartCoroutine(Animate());
    }

    private System.Collections.IEnumerator Animate()
    {
        // This local t hides the field used for swinging, so the ripple leaves the swing phase
        // alone.
        float t = 0f;

        while (t < duration)
        {
            t += Time.deltaTime;

            // Normalized progress (0 → 1)
            float p = t / duration;

            // Ease Out Quad: fast at start, slow at end
            float radius = Mathf.Lerp(0f, 0.5f, 1f - (1f - p) * (1f - p));

            // Fade out
            float fade = 1f - p;

            rippleMat.SetFloat("_Radius", radius);
            rippleMat.SetFloat("_Fade", fade);

            yield return null;
        }
        // The last step can push p past 1, so fade is forced to exactly 0 at the end.
        rippleMat.SetFloat("_Fade", 0f);
    }
    public void BackToDefaultPosition()
    {
        _pointer.position = _defaultPosition;
        
    }
}
