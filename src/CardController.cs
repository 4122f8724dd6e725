using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using RTLTMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class CardController : MonoBehaviour
{
    // Direction currently locked in via the helper buttons (the in-game alternative to swiping).
    private enum AssistDirection { None, Left, Right }
    [SerializeField] private Animator[] _partiesAnimator = new Animator[4];
    [SerializeField] private RTLTextMeshPro _rightAnswerText, _leftAnswerText;
    [SerializeField] private Animator _rightPartiesCircleAnimator, _leftPartiesCircleAnimator;
    [SerializeField] private RTLTextMeshPro _backText;
    [SerializeField] private Animator _answerAnimator;
    [Header("SFX")]
    [SerializeField] private AudioClip _leftSFX, _rightSFX, _enterMapSFX, _enterCardSFX;

    [Header("Card Assist Buttons (scene-authored)")]
    [SerializeField] private Button _leftTriggerButton;
    [SerializeField] private Button _rightTriggerButton;
    [SerializeField] private Button _leftConfirmButton;
    [SerializeField] private Button _leftCancelButton;
    [SerializeField] private Button _rightConfirmButton;
    [SerializeField] private Button _rightCancelButton;

    [Header("Card Tilt & Swipe Tuning")]
    [Tooltip("Absolute max rotation (degrees) the card can ever reach - the swipe's own clamp ceiling, and the ceiling a direction button's tilt can be pulled further toward with the mouse.")]
    [SerializeField] private float _assistTiltRotation = 10f;
    [Tooltip("How far past the base drag distance (as a multiple of it) the player must swipe before the answer reveals - and before releasing the swipe commits the choice.")]
    [SerializeField] private float _swipeCommitMultiplier = 3f;
    [Tooltip("Rotation (degrees) a direction button's tilt-in animation stops at - kept below Assist Tilt Rotation so grabbing the card and pulling further still has room to move before hitting the true max.")]
    [SerializeField] private float _assistEngageRotation = 8f;
    [Header("Card Horizontal Offset (all three share one unit: fraction of screen width, e.g. 0.02 = 2%)")]
    [Tooltip("MAX - the absolute ceiling the card can ever be pushed to, by swipe or by pulling past the engaged pose with the mouse.")]
    [SerializeField] private float _assistTiltOffsetRatio = 0.0208f;
    [Tooltip("ENGAGE - where a direction button's tilt-in animation stops on its own, before the player touches anything.")]
    [SerializeField] private float _assistEngageOffsetRatio = 0.0104f;
    [Tooltip("CANCEL - dragging the engaged card back toward center, once its offset drops to this value, cancels the assist direction and hands over to ordinary free-drag control. Must be less than Engage. Rotation is scaled to match exactly at that same instant (using the swipe's own d = offset*10 + baseDragDistance relationship), so the handoff never jumps regardless of how close to Engage or to zero this is set.")]
    [SerializeField] private float _assistCancelOffsetRatio = 0.006f;
    [Tooltip("How long each assist button's own flip-in/flip-out animation takes (the direction trigger and the confirm/cancel pair both use this).")]
    [SerializeField] private float _assistFlipDuration = 0.1667f;
    [Tooltip("How long the card takes to tilt in when a direction button is pressed, and to tilt back to level when Cancel is pressed.")]
    [SerializeField] private float _assistTiltDuration = 0.6f;
    [Tooltip("How long the card takes to spring back to the engaged pose when the mouse is released without pulling it far enough to cancel - a smooth glide instead of an instant snap.")]
    [SerializeField] private float _assistReleaseSpringDuration = 0.3f;
    [Tooltip("First card only: seconds after the player's last input (releasing the card undecided, or cancelling an assist direction) before the card's idle left/right hint animation starts again.")]
    [SerializeField] private float _beginningResumeDelay = 3f;

    [Header("Swipe Commit Ring (scene-authored)")]
    [Tooltip("Radial-fill Image (Type=Filled, Radial 360) that follows the cursor during an ordinary swipe drag once the card starts tilting. Empty when the tilt just started, full right at the drag distance where releasing would commit the choice - emptying back down if pulled back toward center. Purely a visual aid; leave unassigned to disable it entirely.")]
    [SerializeField] private Image _swipeCommitRing;

    private bool _isPressed = false, _isBeginning = false, _isBeginningDebug = false;
    private bool[] _isPartiesHaveValue = new bool[8];
    private bool _isMapOpen = false;
    private bool _inputLocked = false; // card animations' own guard, kept separate from the map guard above - see SetInputLocked.
    private PlayerInputActions _playerInputActions;
    private InputAction _fingerMovement, _fingerPressed;
    private Vector2 _fingerFirstPoint, _fingerPosition;
    private short _cartDirection; // 0: idle, 1: swiped right, 2: swiped left
    private Vector2 _defaultCartPosition;
    private Vector3 _defaultPosition; // resting world position of the card's RectTransform - tilt offsets below are applied on top of this, never accumulated
    private float _initValueToMove;
    private Coroutine _beginningResumeCoroutine;
    private bool _pressMovedCard;
    private const string BeginningAnswerState = "Beginning Answer";
    private const string HideAnswerState = "HideAnswerAnimation";
    private const string ActiveAnswersState = "ActiveAnswers";

    // --- Card-assist-button state ---
    private AssistDirection _assistDirection = AssistDirection.None;
    private bool _assistAnimating = false;
    private Coroutine _assistTiltCoroutine;
    private bool _assistButtonsReady = false;
    private bool _assistButtonsSuppressed = false; // true while the assist buttons are kept hidden from outside - see SetAssistButtonsSuppressed
    private float _cardTiltZ = 0f, _cardOffsetX = 0f;
    private int _assistLastDisableFrame = -1000;
    // RectTransforms of every assist button, to drive their flip animations below.
    private RectTransform _leftTriggerRect, _rightTriggerRect;
    private RectTransform _leftConfirmRect, _leftCancelRect, _rightConfirmRect, _rightCancelRect;
    private RectTransform[] _bothTriggerRects, _leftTriggerRects, _rightTriggerRects, _leftConfirmCancelRects, _rightConfirmCancelRects;
    // Flip animation coroutines of each side's buttons, tracked per side so a new flip on one side
    // stops that side's previous flip without touching the other side.
    private Coroutine _leftAssistButtonCoroutine, _rightAssistButtonCoroutine;

    public static CardController instance;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;

        _playerInputActions = new PlayerInputActions();
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;
        _defaultCartPosition = transform.position;
        _defaultPosition = transform.position;
        foreach (Animator anim in _partiesAnimator)
        {
            anim.SetBool("Landscape", true);
        }
        SetupAssistButtons();
    }

    private void Start()
    {
        _initValueToMove = GetComponent<RectTransform>().rect.width / 15f;
        _initValueToMove *= (UIManager.instance.GetCanvas().scaleFactor);
    }

    private void OnEnable()
    {
        Debug.Log($"[ASSIST-DEBUG] OnEnable fired at frame {Time.frameCount}, _isMapOpen={_isMapOpen}, _assistDirection={_assistDirection}, _assistLastDisableFrame={_assistLastDisableFrame}");
        // Two independent guards can keep this component off, the animation lock and the open map.
        // Setting enabled from elsewhere must not bypass either of them, so OnEnable re-disables
        // immediately.
        if (_inputLocked)
        {
            // A card animation is still playing - stay disabled until it unlocks input.
            Debug.Log("[ASSIST-DEBUG] OnEnable: input locked by a card animation, self-disabling immediately");
            enabled = false;
            return;
        }
        if (_isMapOpen)
        {
            // The map is open - stay disabled, no reveal logic runs.
            Debug.Log("[ASSIST-DEBUG] OnEnable: _isMapOpen true, self-disabling immediately, no reveal logic runs");
            enabled = false;
            return;
        }

        _playerInputActions.Enable();
        // Handlers are attached on every enable and removed in OnDisable, so each enable/disable
        // pair leaves exactly one subscription. The early returns above happen before subscribing,
        // which is why OnDisable's removals stay harmless in that case.
        _fingerPressed.canceled += TouchReleased;
        _fingerPressed.started += TouchPressed;

        if (_assistButtonsReady)
        {
            // Re-enabled on the frame right after a disable: treat it as a blip, not a new presentation.
            bool isInstantBlip = (Time.frameCount - _assistLastDisableFrame) <= 1;
            Debug.Log($"[ASSIST-DEBUG] OnEnable: isInstantBlip={isInstantBlip} (frame {Time.frameCount} - lastDisable {_assistLastDisableFrame})");
            if (isInstantBlip)
            {
                // Restore the engaged direction's confirm/cancel pair instantly, no re-entry animation.
                if (_assistDirection != AssistDirection.None)
                {
                    bool isRight = (_assistDirection == AssistDirection.Right);
                    SnapButtonGroup(isRight ? _rightConfirmCancelRects : _leftConfirmCancelRects, visible: true);
                    Debug.Log("[ASSIST-DEBUG] OnEnable: blip with direction engaged, restored confirm/cancel pair (no trigger reveal)");
                }
                else
                {
                    Debug.Log("[ASSIST-DEBUG] OnEnable: idle blip, doing nothing (no reveal)");
                }
            }
            else
            {
                // This path only runs when the previous disable was more than one frame ago.
                // _assistDirection was left set by OnDisable for blip recovery, so it has to be
                // dropped here.
                _assistDirection = AssistDirection.None; // never carry direction state into a new presentation
                HideAllAssistButtonsInstant();           // deterministic state first, then flip both triggers in
                if (!_assistButtonsSuppressed)
                {
                    Debug.Log($"[ASSIST-DEBUG] >>> OnEnable: REAL REVEAL FIRING (path 1) at frame {Time.frameCount} <<<");
                    RestartAssistBothCoroutine(FlipButtonGroup(_bothTriggerRects, revealing: true, _assistFlipDuration));
                }
                else
                {
                    Debug.Log($"[ASSIST-DEBUG] OnEnable: suppressed, staying hidden at frame {Time.frameCount}");
                }
            }
        }
    }

    private void OnDisable()
    {
        Debug.Log($"[ASSIST-DEBUG] OnDisable fired at frame {Time.frameCount}, _assistDirection={_assistDirection}");
        _fingerPressed.canceled -= TouchReleased;
        _fingerPressed.started -= TouchPressed;
        _playerInputActions.Disable();

        if (_assistButtonsReady)
        {
            // Deliberately does NOT clear _assistDirection, so a blip re-enable can restore it.
            _assistLastDisableFrame = Time.frameCount;
            // Coroutines stop when the behaviour is disabled, so the handle is dropped rather than
            // stopped. _assistAnimating is cleared too, because a stopped tilt routine never
            // reaches its own reset line.
            _assistTiltCoroutine = null;
            StopAssistButtonCoroutines();
            _assistAnimating = false;
            HideAllAssistButtonsInstant();
        }
    }

    private void Update()
    {
        if (!_isPressed) return;

        // While a tilt, tilt-back or spring-back coroutine runs, it is the only writer of the card
        // transform. Skipping the drag here avoids the two fighting over the pose.
        if (_assistAnimating) return; // assist tilt animation owns this frame

        if (_assistDirection != AssistDirection.None)
        {
            AssistEngagedDragUpdate();
            return;
        }

        _fingerPosition = _fingerMovement.ReadValue<Vector2>();

        // Once the threshold is crossed the flag stays true for the rest of the press. Moving back
        // does not turn the press into a tap again.
        if (!_pressMovedCard)
        {
            // 10 px is the fallback when no EventSystem exists. Squared distances are compared to
            // avoid a square root.
            float deadZone = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10f; // movement beyond the drag threshold counts as a drag, not a tap
            _pressMovedCard = (_fingerPosition - _fingerFirstPoint).sqrMagnitude > deadZone * deadZone;
        }

        // Vertical follow is damped to 1/20 of finger travel and limited to plus or minus twice
        // the tilt threshold.
        transform.position = new Vector3(transform.position.x, _defaultPosition.y + Mathf.Clamp((_fingerPosition.y - _fingerFirstPoint.y) / 20f, -2 * _initValueToMove, 2 * _initValueToMove), 0);

        UpdateSwipeCommitRing();

        // Below _initValueToMove of horizontal travel the card does not move sideways at all. Past
        // it, rotation grows by 1 degree per 40 px and offset by 1 px per 10 px, both clamped to
        // the max values.
        if (_fingerPosition.x - _fingerFirstPoint.x > _initValueToMove)
        {
            transform.eulerAngles = new Vector3(0, 0, -Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 40f, 0, _assistTiltRotation));
            transform.position = new Vector3(_defaultPosition.x + Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10f, 0, RatioToPixels(_assistTiltOffsetRatio)), transform.position.y, 0);

            // The answer is shown only after the player dragged the commit multiplier times the distance needed to only rotate the card
            if (_fingerPosition.x - _fingerFirstPoint.x > _initValueToMove * _swipeCommitMultiplier)
            {
                // Sound and party animations fire only on the frame the drag first crosses into
                // this side. This keeps them from replaying every frame while the drag is held
                // past the commit distance.
                if (_cartDirection != 1)
                {
                    CallRightCardSFX();
                    for (int i = 0; i < 4; i++)
                    {
                        // Indices 0 to 3 of _isPartiesHaveValue belong to the right answer. The
                        // left branch reads 4 to 7.
                        if (_isPartiesHaveValue[i]) _partiesAnimator[i].SetBool("isGoUp", true);
                        else _partiesAnimator[i].SetBool("isGoUp", false);
                    }
                }
                _cartDirection = 1;
                _leftAnswerText.enabled = false;
                _rightAnswerText.enabled = true;
                _leftPartiesCircleAnimator.gameObject.SetActive(false);
                _rightPartiesCircleAnimator.gameObject.SetActive(true);
                _rightPartiesCircleAnimator.SetTrigger("ShowQuestion");
                _answerAnimator.SetBool("IsShowAnswer", true);
                CardManager.instance.PartiesFillerActivator(true, true);
            }
            else
            {
                // Between the tilt threshold and the commit distance the card keeps its tilt, but
                // any shown answer is withdrawn.
                CancelAnswer(false);
            }
        }
        else if (_fingerFirstPoint.x - _fingerPosition.x > _initValueToMove)
        {
            transform.eulerAngles = new Vector3(0, 0, Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 40f, 0, _assistTiltRotation));
            transform.position = new Vector3(_defaultPosition.x - Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10f, 0, RatioToPixels(_assistTiltOffsetRatio)), transform.position.y, 0);
            if (_fingerFirstPoint.x - _fingerPosition.x > _initValueToMove * _swipeCommitMultiplier)
            {
                if (_cartDirection != 2)
                {
                    CallLeftCardSFX();
                    for (int i = 0; i < 4; i++)
                    {
                        if (_isPartiesHaveValue[i + 4]) _partiesAnimator[i].SetBool("isGoUp", true);
                        else _partiesAnimator[i].SetBool("isGoUp", false);
                    }
                }

                _cartDirection = 2;
                _rightAnswerText.enabled = false;
                _leftAnswerText.enabled = true;
                _leftPartiesCircleAnimator.gameObject.SetActive(true);
                _rightPartiesCircleAnimator.gameObject.SetActive(false);
                _leftPartiesCircleAnimator.SetTrigger("ShowQuestion");
                _answerAnimator.SetBool("IsShowAnswer", true);
                CardManager.instance.PartiesFillerActivator(true, false);
            }
            else
            {
                CancelAnswer(false);
            }
        }
        else
        {
            CancelAnswer(true);
        }
    }

    private void CancelAnswer(bool backToDefault)
    {
        if (backToDefault)
        {
            transform.eulerAngles = new Vector3(0, 0, 0);
            transform.position = new Vector3(_defaultCartPosition.x, transform.position.y);
        }

        if (_cartDirection != 0)
        {
            for (int i = 0; i < 4; i++)
            {
                // _cartDirection 1 selects entries 0 to 3 and 2 selects entries 4 to 7, so only
                // the parties raised for the side being left are lowered. This relies on
                // _cartDirection being 1 or 2 whenever it is non-zero.
                if (_isPartiesHaveValue[i + 4 * (_cartDirection - 1)])
                {
                    _partiesAnimator[i].SetTrigger("GoDown");
                    _partiesAnimator[i].SetBool("isGoUp", false);
                }
            }
        }

        _cartDirection = 0;
        _answerAnimator.SetBool("IsShowAnswer", false);
        _leftPartiesCircleAnimator.gameObject.SetActive(false);
        _rightPartiesCircleAnimator.gameObject.SetActive(false);
        CardManager.instance.PartiesFillerActivator(false, false);
    }

    private void TouchPressed(InputAction.CallbackContext context)
    {
        // A touch on one of the assist buttons is handled by that button's onClick, never as a swipe.
        if (IsPointerOverAssistButtons()) return;

        _fingerFirstPoint = _fingerMovement.ReadValue<Vector2>();
        _isPressed = true; _pressMovedCard = false;
        StopBeginningHint(); // touching the card is interaction, so stop hinting
    }

    private void TouchReleased(InputAction.CallbackContext context)
    {
        // A release without a recorded press is ignored, for example after a press that began over
        // a helper button.
        if (!_isPressed) return;
        Debug.Log("CardFuuuuuuuuck");
        _isPressed = false;
        HideSwipeCommitRing();

        // A direction is engaged via the helper buttons: spring the card back to the engaged pose.
        if (_assistDirection != AssistDirection.None)
        {
            bool isRight = _assistDirection == AssistDirection.Right;
            float engagedRotation = isRight ? -_assistEngageRotation : _assistEngageRotation;
            float engagedOffsetX = RatioToPixels(_assistEngageOffsetRatio) * (isRight ? 1f : -1f);
            if (_assistTiltCoroutine != null) StopCoroutine(_assistTiltCoroutine);
            _assistTiltCoroutine = StartCoroutine(AssistSpringBackRoutine(engagedRotation, engagedOffsetX));
            return;
        }

        switch (_cartDirection)
        {
            case 0:
                transform.position = _defaultCartPosition;
                // A release after real movement waits the resume delay before the first card's
                // hint resumes. A plain tap restarts the hint right away.
                if (_pressMovedCard) ScheduleBeginningResume();
                else StartBeginningHint();
                break;
            case 1:
                transform.position = _defaultCartPosition;
                _leftPartiesCircleAnimator.gameObject.SetActive(true);
                _rightPartiesCircleAnimator.gameObject.SetActive(true);
                _isBeginning = false;
                CardManager.instance.NextCard(true);
                break;
            case 2:
                transform.position = _defaultCartPosition;
                _leftPartiesCircleAnimator.gameObject.SetActive(true);
                _rightPartiesCircleAnimator.gameObject.SetActive(true);
                _isBeginning = false;
                CardManager.instance.NextCard(false);
                break;
        }
        // The origin is re-read so a stale origin cannot leak into the next press. Clearing
        // _cartDirection first makes CancelAnswer skip the GoDown loop, because NextCard has
        // already handled the chosen side.
        _fingerFirstPoint = _fingerMovement.ReadValue<Vector2>();
        _cartDirection = 0; // setting back to beginning
        CancelAnswer(true); // cancel all
    }

    public void IsBeginning()
    {
        Debug.Log("IsBeginning");
        _answerAnimator.SetBool("IsBeginning", true);
        _isBeginning = true;
    }

    private void StopBeginningHint()
    {
        if (_beginningResumeCoroutine != null) { StopCoroutine(_beginningResumeCoroutine); _beginningResumeCoroutine = null; }
        CardManager.instance.IsNotBeginningCardAnimator();
        StopBeginningAnswers();
    }

    private void StopBeginningAnswers()
    {
        _answerAnimator.SetBool("IsBeginning", false);
        if (!_answerAnimator.isActiveAndEnabled) return;
        // The forced replay below only applies while the beginning state is playing. Any other
        // state is left to the animator's own transitions.
        if (!_answerAnimator.GetCurrentAnimatorStateInfo(0).IsName(BeginningAnswerState)) return;
        // Jumping to ActiveAnswers and then to the last frame of HideAnswer, each evaluated
        // immediately, ends the hint on its hidden pose within this frame rather than blending
        // out.
        _answerAnimator.Play(ActiveAnswersState, 0, 0f);
        _answerAnimator.Update(0f);
        _answerAnimator.Play(HideAnswerState, 0, 1f);
        _answerAnimator.Update(0f);
    }

    /// <summary>
    /// The pending resume is always cancelled. A new one is started only while the first card is
    /// still in its beginning phase.
    /// </summary>
    private void ScheduleBeginningResume() { if (_beginningResumeCoroutine != null) StopCoroutine(_beginningResumeCoroutine); _beginningResumeCoroutine = _isBeginning ? StartCoroutine(BeginningResumeRoutine()) : null; }
    private IEnumerator BeginningResumeRoutine()
    {
        yield return new WaitForSeconds(_beginningResumeDelay);
        while (_isBeginning && (_isPressed || _assistDirection != AssistDirection.None || _assistAnimating)) yield return null;
        _beginningResumeCoroutine = null;
        StartBeginningHint();
    }

    private void StartBeginningHint()
    {
        if (!_isBeginning) return;
        _leftAnswerText.enabled = true;
        _rightAnswerText.enabled = true;
        CardManager.instance.Beginning();
        IsBeginning();
        _isBeginningDebug = true;
    }

    public void NotBeginning()
    {
        _answerAnimator.SetBool("IsBeginning", false);
    }

    public void SetBackTextActive()
    {
        _backText.enabled = true;
        CardManager.instance.SetBackCardSprite();
    }

    public bool[] IsPartiesHaveValue { get { return _isPartiesHaveValue; } set { _isPartiesHaveValue = value; } }
    public void CallRightCardSFX()
    {
        AudioManager.instance.PlaySFX(_rightSFX);
    }

    public void CallLeftCardSFX()
    {
        AudioManager.instance.PlaySFX(_leftSFX);
    }

    public void PartiesGoDown()
    {
        for (int i = 0; i < 4; i++)
        {
            _partiesAnimator[i].SetTrigger("GoDown");
            _partiesAnimator[i].SetBool("isGoUp", false);
        }
    }

    public void PartyGoUp(byte index)
    {
        _partiesAnimator[index].SetBool("isGoUp", true);
    }

    public void SetInputLocked(bool locked)
    {
        Debug.Log($"[ASSIST-DEBUG] CardController.SetInputLocked({locked}) called at frame {Time.frameCount}");
        _inputLocked = locked;
        if (locked)
        {
            // Locking disables this component at once, and OnEnable refuses to re-enable it until
            // the lock is cleared. Unlocking does not re-enable it, so the caller has to set
            // enabled again.
            enabled = false;
            HideSwipeCommitRing();
        }
    }

    public void MapStatus(bool b)
    {
        Debug.Log($"[ASSIST-DEBUG] CardController.MapStatus({b}) called at frame {Time.frameCount}");
        if (b)
        {
            _isMapOpen = true;
            enabled = false;
            HideSwipeCommitRing();

            AudioManager.instance.PlaySFX(_enterMapSFX);
        }

        else
        {
            _isMapOpen = false;
            // Re-enabling still passes through OnEnable, which stays disabled if the animation
            // lock is set.
            enabled = true;
            AudioManager.instance.PlaySFX(_enterCardSFX);
        }
    }

    // Hides the assist buttons instantly and resets the engaged direction; when unsuppressed while
    // this card is still enabled, the triggers flip back in.
    public void SetAssistButtonsSuppressed(bool suppress)
    {
        if (!_assistButtonsReady) return;
        Debug.Log($"[ASSIST-DEBUG] SetAssistButtonsSuppressed({suppress}) called at frame {Time.frameCount}, enabled={enabled}");
        _assistButtonsSuppressed = suppress;
        _assistDirection = AssistDirection.None;
        if (_assistTiltCoroutine != null) { StopCoroutine(_assistTiltCoroutine); _assistTiltCoroutine = null; }
        StopAssistButtonCoroutines();
        _assistAnimating = false;
        HideAllAssistButtonsInstant(); // quick, deterministic state (no animation)
        // The reveal only runs while this card is enabled. Otherwise the next non-blip OnEnable
        // does it.
        if (!suppress && enabled)
        {
            // Only re-reveal if this card is still live; otherwise the next OnEnable handles it.
            Debug.Log($"[ASSIST-DEBUG] >>> SetAssistButtonsSuppressed: REAL REVEAL FIRING (path 2) at frame {Time.frameCount} <<<");
            RestartAssistBothCoroutine(FlipButtonGroup(_bothTriggerRects, revealing: true, _assistFlipDuration));
        }
    }

    /// <summary>
    /// All offset ratios are fractions of screen width. For example, 0.0104 on a 1920 px wide
    /// screen is about 20 px.
    /// </summary>
    private float RatioToPixels(float ratio) => ratio * Screen.width;

    // ------------------------------------------------------------------
    // Swipe-commit ring: a radial-fill Image shown while an ordinary swipe
    // drag is past the card's tilt threshold. It fills to full exactly at
    // `_initValueToMove * _swipeCommitMultiplier` worth of drag and empties
    // back toward zero as the drag comes back toward center.
    // ------------------------------------------------------------------
    private void UpdateSwipeCommitRing()
    {
        if (_swipeCommitRing == null) return;

        float draggedX = _fingerPosition.x - _fingerFirstPoint.x; // positive = right, negative = left
        // Both terms equal |draggedX|. The result is the unsigned horizontal drag.
        float dragDistance = Mathf.Max(Mathf.Abs(draggedX), Mathf.Abs(-draggedX));
        bool inTiltThreshold = dragDistance > _initValueToMove;

        _swipeCommitRing.gameObject.SetActive(inTiltThreshold);
        if (!inTiltThreshold) return;

        // Follows the finger/cursor, not the card.
        _swipeCommitRing.transform.position = new Vector3(_fingerPosition.x, _fingerPosition.y, 0f);
        // This is 0 at the tilt threshold and 1 at the commit distance. With a 40 px threshold and
        // a multiplier of 3, a 80 px drag gives 0.5.
        _swipeCommitRing.fillAmount = Mathf.InverseLerp(_initValueToMove, _initValueToMove * _swipeCommitMultiplier, dragDistance);
    }

    private void HideSwipeCommitRing()
    {
        if (_swipeCommitRing == null) return;
        _swipeCommitRing.gameObject.SetActive(false);
    }

    // --- Assist button flip animations: trigger buttons flip in first, then the confirm/cancel pair;
    // --- reverting flips them back in reverse order ---

    // Plain smoothstep - symmetric in/out.
    private static float AssistFlipEase(float t) => t * t * (3f - 2f * t);

    private IEnumerator FlipButtonGroup(RectTransform[] rects, bool revealing, float duration)
    {
        // From edge-on (270) to fully faced (180) on reveal, and back to edge-on on hide.
        float from = revealing ? 270f : 180f, to = revealing ? 180f : 270f;
        if (revealing) { for (int i = 0; i < rects.Length; i++) rects[i].gameObject.SetActive(true); }
        float t = 0f;
        while (t < duration)
        {
            // t can overshoot the duration. It is clamped inside the ease, and the final pose is
            // written exactly after the loop.
            t += Time.deltaTime;
            float y = Mathf.LerpUnclamped(from, to, AssistFlipEase(Mathf.Clamp01(t / duration)));
            for (int i = 0; i < rects.Length; i++) rects[i].localEulerAngles = new Vector3(0f, y, 0f);
            yield return null;
        }
        for (int i = 0; i < rects.Length; i++) rects[i].localEulerAngles = new Vector3(0f, to, 0f);
        // Hidden buttons are deactivated only after they finish turning edge-on. Revealed ones are
        // activated before turning.
        if (!revealing) { for (int i = 0; i < rects.Length; i++) rects[i].gameObject.SetActive(false); }
    }

    private void SnapButtonGroup(RectTransform[] rects, bool visible)
    {
        float to = visible ? 180f : 270f;
        for (int i = 0; i < rects.Length; i++)
        {
            rects[i].gameObject.SetActive(visible);
            rects[i].localEulerAngles = new Vector3(0f, to, 0f);
        }
    }

    // Stops both sides' button flip coroutines.
    private void StopAssistButtonCoroutines()
    {
        if (_leftAssistButtonCoroutine != null) { StopCoroutine(_leftAssistButtonCoroutine); _leftAssistButtonCoroutine = null; }
        if (_rightAssistButtonCoroutine != null) { StopCoroutine(_rightAssistButtonCoroutine); _rightAssistButtonCoroutine = null; }
    }

    // Restarts one side's flip coroutine without touching the other side's.
    private void RestartAssistSideCoroutine(bool isRight, IEnumerator routine)
    {
        if (isRight)
        {
            if (_rightAssistButtonCoroutine != null) StopCoroutine(_rightAssistButtonCoroutine);
            _rightAssistButtonCoroutine = StartCoroutine(routine);
        }
        else
        {
            if (_leftAssistButtonCoroutine != null) StopCoroutine(_leftAssistButtonCoroutine);
            _leftAssistButtonCoroutine = StartCoroutine(routine);
        }
    }

    // Both sides at once, from a clean slate.
    private void RestartAssistBothCoroutine(IEnumerator routine)
    {
        StopAssistButtonCoroutines();
        // Both handles refer to one coroutine, so a later per-side restart stops the whole shared
        // reveal, including the other side's flip.
        Coroutine both = StartCoroutine(routine);
        _leftAssistButtonCoroutine = both;
        _rightAssistButtonCoroutine = both;
    }

    // Trigger flips out first, then, only if still the same direction, the confirm/cancel pair flips in.
    private IEnumerator AssistEngageSequence(bool isRight)
    {
        yield return FlipButtonGroup(isRight ? _rightTriggerRects : _leftTriggerRects, revealing: false, _assistFlipDuration);
        AssistDirection expected = isRight ? AssistDirection.Right : AssistDirection.Left;
        // The direction may have changed or been cancelled while the trigger was flipping out. In
        // that case the stale confirm/cancel pair is not shown.
        if (_assistDirection == expected) yield return FlipButtonGroup(isRight ? _rightConfirmCancelRects : _leftConfirmCancelRects, revealing: true, _assistFlipDuration);
    }

    // Confirm/cancel pair flips out first, then the trigger flips back in.
    private IEnumerator AssistRevertSequence(bool isRight)
    {
        yield return FlipButtonGroup(isRight ? _rightConfirmCancelRects : _leftConfirmCancelRects, revealing: false, _assistFlipDuration);
        yield return FlipButtonGroup(isRight ? _rightTriggerRects : _leftTriggerRects, revealing: true, _assistFlipDuration);
    }

    private void SetupAssistButtons()
    {
        // All six buttons are assigned in the Inspector; without them the helper-button feature stays off.
        _assistButtonsReady = _leftTriggerButton != null && _rightTriggerButton != null
            && _leftConfirmButton != null && _leftCancelButton != null
            && _rightConfirmButton != null && _rightCancelButton != null;
        if (!_assistButtonsReady)
        {
            Debug.LogWarning("CardController: one or more Card Assist Button references are unassigned - the helper-button swipe alternative is disabled until they're wired up in the Inspector.");
            return;
        }

        _leftTriggerRect = _leftTriggerButton.GetComponent<RectTransform>();
        _rightTriggerRect = _rightTriggerButton.GetComponent<RectTransform>();
        _leftConfirmRect = _leftConfirmButton.GetComponent<RectTransform>();
        _leftCancelRect = _leftCancelButton.GetComponent<RectTransform>();
        _rightConfirmRect = _rightConfirmButton.GetComponent<RectTransform>();
        _rightCancelRect = _rightCancelButton.GetComponent<RectTransform>();

        _bothTriggerRects = new RectTransform[] { _leftTriggerRect, _rightTriggerRect };
        _leftTriggerRects = new RectTransform[] { _leftTriggerRect };
        _rightTriggerRects = new RectTransform[] { _rightTriggerRect };
        _leftConfirmCancelRects = new RectTransform[] { _leftConfirmRect, _leftCancelRect };
        _rightConfirmCancelRects = new RectTransform[] { _rightConfirmRect, _rightCancelRect };

        EnsureAssistMarker(_leftTriggerButton.gameObject);
        EnsureAssistMarker(_rightTriggerButton.gameObject);
        EnsureAssistMarker(_leftConfirmButton.gameObject);
        EnsureAssistMarker(_leftCancelButton.gameObject);
        EnsureAssistMarker(_rightConfirmButton.gameObject);
        EnsureAssistMarker(_rightCancelButton.gameObject);

        // Each listener captures its own direction argument.
        _leftTriggerButton.onClick.AddListener(() => OnAssistTriggerClicked(false));
        _rightTriggerButton.onClick.AddListener(() => OnAssistTriggerClicked(true));
        _leftConfirmButton.onClick.AddListener(() => OnAssistConfirmClicked(false));
        _leftCancelButton.onClick.AddListener(() => OnAssistCancelClicked(false));
        _rightConfirmButton.onClick.AddListener(() => OnAssistConfirmClicked(true));
        _rightCancelButton.onClick.AddListener(() => OnAssistCancelClicked(true));

        HideAllAssistButtonsInstant();
    }

    private void HideAllAssistButtonsInstant()
    {
        // Quick, deterministic state - no animation.
        SnapButtonGroup(_leftConfirmCancelRects, visible: false);
        SnapButtonGroup(_rightConfirmCancelRects, visible: false);
        SnapButtonGroup(_bothTriggerRects, visible: false);
        // The triggers are made clickable again here because engaging a direction turns its own
        // trigger off.
        _leftTriggerButton.interactable = true; _rightTriggerButton.interactable = true;
    }

    // Gives a button GameObject the marker component used to recognise assist buttons under the pointer.
    private void EnsureAssistMarker(GameObject go)
    {
        if (go.GetComponent<CardAssistButtonMarker>() == null)
        {
            go.AddComponent<CardAssistButtonMarker>();
        }
    }

    // True if the current touch/pointer position is over one of the assist buttons.
    private bool IsPointerOverAssistButtons()
    {
        if (EventSystem.current == null) return false;
        Vector2 screenPosition = _fingerMovement.ReadValue<Vector2>();
        PointerEventData pointerData = new PointerEventData(EventSystem.current) { position = screenPosition };
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        for (int i = 0; i < results.Count; i++)
        {
            // A parent lookup lets clicks on child graphics, such as a button label, count as a
            // hit on the button.
            if (results[i].gameObject.GetComponentInParent<CardAssistButtonMarker>() != null)
            {
                return true;
            }
        }
        return false;
    }

    private void OnAssistTriggerClicked(bool isRight)
    {
        if (!_assistButtonsReady) return;
        AssistDirection newDirection = isRight ? AssistDirection.Right : AssistDirection.Left;
        // Already engaged on this same direction - nothing to do.
        if (_assistDirection == newDirection) return;

        HideSwipeCommitRing();
        if (_isBeginning) StopBeginningHint(); // picking a direction counts as interacting with the first card

        // The tilt tween starts from the card's actual current pose, whether that pose came from a
        // drag, a spring-back or the other side.
        SyncCardTiltFromTransform();
        if (_assistTiltCoroutine != null) { StopCoroutine(_assistTiltCoroutine); _assistTiltCoroutine = null; _assistAnimating = false; }

        bool switchingSides = _assistDirection != AssistDirection.None;
        if (switchingSides)
        {
            bool wasRight = (_assistDirection == AssistDirection.Right);
            (wasRight ? _rightTriggerButton : _leftTriggerButton).interactable = true;
            // The previously engaged side flips its buttons back.
            RestartAssistSideCoroutine(wasRight, AssistRevertSequence(wasRight));
        }

        _assistDirection = newDirection;

        (isRight ? _rightTriggerButton : _leftTriggerButton).interactable = false; // disable the just-activated button
        AssistEngage(isRight); // shows this direction's answer state

        // Tilts from wherever the card currently is toward the engaged pose.
        _assistTiltCoroutine = StartCoroutine(AssistTiltRoutine(isRight));
        RestartAssistSideCoroutine(isRight, AssistEngageSequence(isRight));
    }

    private void OnAssistConfirmClicked(bool isRight)
    {
        AssistDirection pressed = isRight ? AssistDirection.Right : AssistDirection.Left;
        if (_assistDirection != pressed) return;
        _assistDirection = AssistDirection.None;
        if (_assistTiltCoroutine != null) { StopCoroutine(_assistTiltCoroutine); _assistTiltCoroutine = null; }
        StopAssistButtonCoroutines();
        _assistAnimating = false;
        _isBeginning = false;
        // Confirming ends the first-card phase, so any pending hint resume is dropped.
        if (_beginningResumeCoroutine != null) { StopCoroutine(_beginningResumeCoroutine); _beginningResumeCoroutine = null; } // confirming is the decision - no delayed resume
        CardManager.instance.NextCard(isRight);
        AssistDisengage(); // same card-state reset a swipe-release does

        HideAllAssistButtonsInstant();
        _cardTiltZ = 0f; _cardOffsetX = 0f; // card back to level
        ApplyCardTransform();
    }

    private void OnAssistCancelClicked(bool isRight)
    {
        AssistDirection pressed = isRight ? AssistDirection.Right : AssistDirection.Left;
        if (_assistDirection != pressed) return;
        _assistDirection = AssistDirection.None;
        // The handle is not cleared here because it is replaced just below.
        if (_assistTiltCoroutine != null) { StopCoroutine(_assistTiltCoroutine); _assistAnimating = false; }
        _cartDirection = (short)(isRight ? 1 : 2);
        CancelAnswer(false); // withdraws the answer and lowers its raised parties, as a drag back does
        (isRight ? _rightTriggerButton : _leftTriggerButton).interactable = true; // re-enable this side's trigger

        _assistTiltCoroutine = StartCoroutine(AssistCardTiltBackRoutine()); // smooth tilt back to level
        RestartAssistSideCoroutine(isRight, AssistRevertSequence(isRight));

        // The first card's hint resumes only after the configured delay.
        ScheduleBeginningResume();
    }

    // Tilts the card into the engaged pose of the chosen direction; blocks Update's drag while running.
    private IEnumerator AssistTiltRoutine(bool isRight)
    {
        _assistAnimating = true;
        float targetZ = isRight ? -_assistEngageRotation : _assistEngageRotation;
        float engageOffsetPx = RatioToPixels(_assistEngageOffsetRatio);
        float targetX = isRight ? engageOffsetPx : -engageOffsetPx;

        yield return AnimateTiltTo(targetZ, targetX, _assistTiltDuration);
        _assistAnimating = false;
    }

    // Tilts the card back to level after Cancel.
    private IEnumerator AssistCardTiltBackRoutine()
    {
        _assistAnimating = true;
        yield return AnimateTiltTo(0f, 0f, _assistTiltDuration);
        _assistAnimating = false;
    }

    // On release while engaged: glides the card back to the engaged pose; the direction stays engaged.
    private IEnumerator AssistSpringBackRoutine(float targetZ, float targetX)
    {
        _assistAnimating = true;
        yield return AnimateTiltTo(targetZ, targetX, _assistReleaseSpringDuration);
        _assistAnimating = false;
    }

    // Drag while a direction is engaged: pulling outward tilts further up to the max; pulling back toward
    // center reduces the offset and, at the cancel offset, hands over to ordinary free drag.
    private void AssistEngagedDragUpdate()
    {
        _fingerPosition = _fingerMovement.ReadValue<Vector2>();
        transform.position = new Vector3(transform.position.x, _defaultPosition.y + Mathf.Clamp((_fingerPosition.y - _fingerFirstPoint.y) / 20f, -2 * _initValueToMove, 2 * _initValueToMove), 0);

        bool isRight = _assistDirection == AssistDirection.Right;
        float draggedX = _fingerPosition.x - _fingerFirstPoint.x;
        float towardCenter = isRight ? -draggedX : draggedX;
        float engageOffsetPx = RatioToPixels(_assistEngageOffsetRatio);
        float maxOffsetPx = RatioToPixels(_assistTiltOffsetRatio);
        float cancelOffsetPx = RatioToPixels(_assistCancelOffsetRatio);

        float rotation, offset;
        if (towardCenter < 0f)
        {
            // Pulling outward adds to the engaged pose at the swipe's own rates (/40 for degrees,
            // /10 for pixels). The result is clamped so it never exceeds the absolute max tilt and
            // offset.
            float outward = -towardCenter;
            rotation = Mathf.Clamp(_assistEngageRotation + outward / 40f, 0f, _assistTiltRotation);
            offset = Mathf.Clamp(engageOffsetPx + outward / 10f, 0f, maxOffsetPx);
        }
        else
        {
            // Pulling toward center lowers the offset at the same /10 rate the free drag uses.
            // Once it reaches the cancel offset, control passes to the ordinary swipe.
            offset = engageOffsetPx - towardCenter / 10f;
            if (offset <= cancelOffsetPx)
            {
                LiveCancelAssistIntoFreeDrag(cancelOffsetPx, isRight);
                return;
            }
            // Rotation is scaled so that it matches the free drag's rotation at the cancel offset.
            float range = Mathf.Max(engageOffsetPx - cancelOffsetPx, 0.0001f);
            float progress = Mathf.Clamp01((engageOffsetPx - offset) / range);
            // The free drag's rotation is (distance - _initValueToMove) / 40, and its offset is
            // the same quantity / 10. Rotation is therefore offset / 4, which is the rotation the
            // free drag will produce at the cancel offset. For example, an 11.5 px cancel offset
            // gives about 2.9 degrees, clamped to the max tilt.
            float cancelRotation = Mathf.Clamp(cancelOffsetPx / 4f, 0f, _assistTiltRotation);
            rotation = Mathf.Lerp(_assistEngageRotation, cancelRotation, progress);
        }

        _cardTiltZ = isRight ? -rotation : rotation;
        _cardOffsetX = isRight ? offset : -offset;
        transform.eulerAngles = new Vector3(0, 0, _cardTiltZ);
        transform.position = new Vector3(_defaultPosition.x + _cardOffsetX, transform.position.y, 0);
    }

    // Cancels the engaged direction mid-drag and continues as an ordinary free drag from the same pose.
    private void LiveCancelAssistIntoFreeDrag(float cancelOffsetPx, bool wasRight)
    {
        // Setting the direction to None makes the next Update frame run the ordinary swipe path
        // using the shifted origin.
        _assistDirection = AssistDirection.None;
        _assistTiltCoroutine = null;
        _cartDirection = (short)(wasRight ? 1 : 2);
        CancelAnswer(false); // withdraws the answer and lowers its raised parties, as a drag back does
        (wasRight ? _rightTriggerButton : _leftTriggerButton).interactable = true; // re-enable this side's trigger
        RestartAssistSideCoroutine(wasRight, AssistRevertSequence(wasRight)); // flip confirm/cancel back out, then the trigger back in

        // Move the drag origin so the free drag starts exactly at the cancel offset
        // (free drag offset = (distance - _initValueToMove) / 10).
        _cartDirection = 0;
        // Shifts the drag origin so the free-drag formula offset = (distance - _initValueToMove) /
        // 10 gives exactly cancelOffsetPx on the next frame. With _initValueToMove 40 and a cancel
        // offset of 11.5 px, the origin moves 155 px behind the finger, and 155 - 40 = 115 px
        // reads back as 11.5 px, so the handoff does not jump.
        float pushThreshold = _initValueToMove + cancelOffsetPx * 10f;
        float currentFingerX = _fingerMovement.ReadValue<Vector2>().x;
        _fingerFirstPoint = new Vector2(wasRight ? currentFingerX - pushThreshold : currentFingerX + pushThreshold, _fingerFirstPoint.y);
    }

    // Reads the card's current tilt and horizontal offset from its transform into _cardTiltZ/_cardOffsetX.
    private void SyncCardTiltFromTransform()
    {
        float zRotation = transform.eulerAngles.z;
        // eulerAngles.z is reported in the range 0 to 360. Values above 180 are mapped to negative
        // so tilt tweens take the short way. For example, 352 becomes -8.
        _cardTiltZ = zRotation > 180f ? zRotation - 360f : zRotation;
        _cardOffsetX = transform.position.x - _defaultPosition.x;
    }

    private IEnumerator AnimateTiltTo(float targetZ, float targetOffsetX, float duration)
    {
        // Tweens _cardTiltZ/_cardOffsetX from their current values and applies them to the card.
        float startZ = _cardTiltZ;
        float startOffsetX = _cardOffsetX;

        if (duration <= 0f)
        {
            _cardTiltZ = targetZ;
            _cardOffsetX = targetOffsetX;
            ApplyCardTransform();
            yield break;
        }

        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            float factor = Mathf.Clamp01(t / duration);
            _cardTiltZ = Mathf.Lerp(startZ, targetZ, factor);
            _cardOffsetX = Mathf.Lerp(startOffsetX, targetOffsetX, factor);
            ApplyCardTransform();
            yield return null;
        }
        _cardTiltZ = targetZ;
        _cardOffsetX = targetOffsetX;
        ApplyCardTransform();
    }

    private void ApplyCardTransform()
    {
        transform.eulerAngles = new Vector3(0, 0, _cardTiltZ);
        // Y is reset to rest here. The next drag frame recomputes it from the finger.
        transform.position = new Vector3(_defaultPosition.x + _cardOffsetX, _defaultPosition.y, 0);
    }

    // Shows the chosen direction's answer state, the same one the swipe path shows.
    private void AssistEngage(bool isRight)
    {
        if (isRight) CallRightCardSFX(); else CallLeftCardSFX();
        for (int i = 0; i < 4; i++)
        {
            bool hasValue = isRight ? _isPartiesHaveValue[i] : _isPartiesHaveValue[i + 4];
            _partiesAnimator[i].SetBool("isGoUp", hasValue);
        }
        _leftAnswerText.enabled = !isRight;
        _rightAnswerText.enabled = isRight;
        _leftPartiesCircleAnimator.gameObject.SetActive(!isRight);
        _rightPartiesCircleAnimator.gameObject.SetActive(isRight);
        (isRight ? _rightPartiesCircleAnimator : _leftPartiesCircleAnimator).SetTrigger("ShowQuestion");
        _answerAnimator.SetBool("IsShowAnswer", true);
        CardManager.instance.PartiesFillerActivator(true, isRight);
    }

    // Hides the answer state again.
    private void AssistDisengage()
    {
        _answerAnimator.SetBool("IsShowAnswer", false);
        _leftPartiesCircleAnimator.gameObject.SetActive(false);
        _rightPartiesCircleAnimator.gameObject.SetActive(false);
        CardManager.instance.PartiesFillerActivator(false, false);
    }
}
