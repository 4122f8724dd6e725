/*
 * Slides the side bars, menu panel, minigame buttons and black screens by tweening their
 * horizontal anchors, and opens or closes a menu from a button or the Escape action. It also
 * places a tooltip that shows card question or answer text beside a target. One bar state index (0
 * or 1) selects the anchor pair for each element, and running-animation flags make new requests
 * wait until the current one finishes. Opening the menu disables the CardController singleton, and
 * closing it turns it back on.
 */
using System.Collections;
using RTLTMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    [SerializeField] private Canvas _canvas;

    [SerializeField] private RectTransform _leftBar;
    [SerializeField] private RectTransform _rightBar;
    [SerializeField] private RectTransform _leftMinigame;
    [SerializeField] private RectTransform _rightMinigame;
    [SerializeField] private RectTransform _menu;
    /// <summary>
    /// Each anchor array holds one entry per bar state; x becomes anchorMin.x and y becomes
    /// anchorMax.x.
    /// </summary>
    [SerializeField] private Vector2[] _leftBarAnchors;
    [SerializeField] private Vector2[] _rightBarAnchors;
    [SerializeField] private Vector2[] _leftMinigameAnchors;
    [SerializeField] private Vector2[] _rightMinigameAnchors;
    [SerializeField] private RectTransform _menuButton;
    [SerializeField] private RectTransform[] _blackScreens = new RectTransform[2];
    [SerializeField] private float[] _minigamesVerticalAnchors = new float[2];
    /// <summary>
    /// Indexed by the tooltip target index and used as the reference for where the tooltip is
    /// placed.
    /// </summary>
    [SerializeField] private RectTransform[] _tooltipsRectTransforms = new RectTransform[4];
    [SerializeField] private RTLTextMeshPro _tooltipText;
    /// <summary>
    /// Flipped between 0 and 1 by each bar animation, and used as the index into the anchor arrays.
    /// </summary>
    private int _barsCurrentState = 0;
    private bool _isBarAnimationRunning = false;
    private bool _isMenuAnimationRunning = false;
    private bool _isMenuOpen = false;

    /// <summary>
    /// Replaced as a whole by SetCardTextName; entry 0 also supplies the question shown for
    /// inactive inventories.
    /// </summary>
    private CardTextData[] _tooltipCardTexts = new CardTextData[9];
    
    /// <summary>
    /// Remembers whether opening the menu disabled CardController, so that closing only re-enables
    /// what the menu turned off.
    /// </summary>
    private bool _wasCardControllerActive = false;

    [Header("SFX")]
    [SerializeField] private AudioClip _menuButtonSFX;
    private PlayerInputActions _playerInputActions;
    private InputAction _escButton;

    public static UIManager instance;

    private void Awake()
    {
        // The first instance is kept; any later copy destroys its whole GameObject right away.
        if (instance != null)
            DestroyImmediate(gameObject);
        else
            instance = this;

        // Created in Awake because OnEnable, which runs after it, enables these actions.
        _playerInputActions = new PlayerInputActions();
        _playerInputActions.Player.MenuButtonESC.performed += OnESCPerformed;
        Debug.Log("esc Initialized");
    }
    private void OnEnable()
    {
        _playerInputActions.Enable();
        _playerInputActions.Player.MenuButtonESC.performed += OnESCPerformed;

    }

    private void OnDisable()
    {
        _playerInputActions.Player.MenuButtonESC.performed -= OnESCPerformed;
        _playerInputActions.Disable();
    }

    /// <summary>
    /// Stores the caller's array reference; later changes to that array affect the tooltips.
    /// </summary>
    public void SetCardTextName(CardTextData[] cTD)
    {
        _tooltipCardTexts = cTD;
    }

    /// <summary>
    /// Anchor entry 0 is the shown position and entry 1 the hidden one; showing takes 1.5 s and
    /// hiding 1 s.
    /// </summary>
    public void ShowMinigamesButton(bool isShow)
    {
        if (isShow)
        {
            StartCoroutine(AnimateAnchorsHorizontal(_rightMinigame, _rightMinigameAnchors[0], 1.5f));
            StartCoroutine(AnimateAnchorsHorizontal(_leftMinigame, _leftMinigameAnchors[0], 1.5f));
        }
        else
        {
            StartCoroutine(AnimateAnchorsHorizontal(_rightMinigame, _rightMinigameAnchors[1], 1f));
            StartCoroutine(AnimateAnchorsHorizontal(_leftMinigame, _leftMinigameAnchors[1], 1f));
        }
    }

    public void StartBarsAnimation()
    {
        // Ignored while the menu is open or while any bar or menu animation runs.
        if (_isBarAnimationRunning || _isMenuOpen || _isMenuAnimationRunning) return;
        StartCoroutine(BarsAnimationRoutine());
    }

    private IEnumerator BarsAnimationRoutine()
    {
        _isBarAnimationRunning = true;
        _barsCurrentState = 1 - _barsCurrentState;
        StartCoroutine(AnimateAnchorsHorizontal(_leftBar, _leftBarAnchors[_barsCurrentState], 0.5f));
        StartCoroutine(AnimateAnchorsHorizontal(_rightBar, _rightBarAnchors[_barsCurrentState], 0.5f));
        // The menu spans (3x−1, x), where x is the left bar's min anchor, so it ends at the bar's
        // left edge and is 1−2x wide. For example, x=0.4 gives (0.2, 0.4).
        StartCoroutine(AnimateAnchorsHorizontal(_menu, new Vector2(_leftBarAnchors[_barsCurrentState].x * 3 - 1, _leftBarAnchors[_barsCurrentState].x), 0.5f));
        // The black screens fill the space from each screen edge to the nearer bar edge.
        StartCoroutine(AnimateAnchorsHorizontal(_blackScreens[0], new Vector2(0, _leftBarAnchors[_barsCurrentState].x), 0.5f));
        StartCoroutine(AnimateAnchorsHorizontal(_blackScreens[1], new Vector2(_rightBarAnchors[_barsCurrentState].y, 1), 0.5f));
        
        StartCoroutine(AnimateAnchorsHorizontal(_leftMinigame, _leftMinigameAnchors[_barsCurrentState], 1f));
        StartCoroutine(AnimateAnchorsHorizontal(_rightMinigame, _rightMinigameAnchors[_barsCurrentState], 1f));
        
        // Waits one second, which matches the longest tween above, before new requests are
        // accepted again.
        yield return new WaitForSeconds(1);
        _isBarAnimationRunning = false;
    }

    private void OnESCPerformed(InputAction.CallbackContext context)
    {
        Debug.Log("esc Performed");
        StartMenuAnimation();
    }
    public void StartMenuAnimation()
    {
        // Unlike the bar toggle, this is not blocked while the menu is open, because the same call
        // also closes it. AudioManager.instance must exist.
        if (_isBarAnimationRunning || _isMenuAnimationRunning) return;
        AudioManager.instance.PlaySFX(_menuButtonSFX);
        StartCoroutine(MenuAnimationRoutine());
    }
    
    private IEnumerator MenuAnimationRoutine()
    {
        _isMenuAnimationRunning = true;
        // Closing: the bar and menu go back to the anchors of the current bar state, and the
        // minigame buttons return to their shown positions.
        if (_isMenuOpen)
        {
            StartCoroutine(AnimateAnchorsHorizontal(_leftBar, _leftBarAnchors[_barsCurrentState], 0.8f));
            StartCoroutine(AnimateAnchorsHorizontal(_menu, 
                new Vector2(_leftBarAnchors[_barsCurrentState].x * 3 - 1, _leftBarAnchors[_barsCurrentState].x), 0.8f));
            
            // Sends the menu button back to anchoredPosition zero after 0.1 s and rotates it to
            // the opposite side.
            StartCoroutine(MenuButtonAnimation(Vector3.zero, 0.7f, 0.1f));

            StartCoroutine(AnimateAnchorsHorizontal(Jousting.instance.GetJoustingButtonRectTransform(), 
                _leftMinigameAnchors[0], 1f));
            StartCoroutine(AnimateAnchorsHorizontal(BlackjackManager.instance.GetBlackJackButtonRectTransform(), 
                _rightMinigameAnchors[0], 1f));

            _isMenuOpen = false;

            if (_wasCardControllerActive)
            {
                _wasCardControllerActive = false;
                CardController.instance.enabled = true;
            }
        }
        else
        {
            // Vector addition shifts both of the current right bar anchors by the y of the left
            // bar's state-1 anchors, moving the left bar to that offset.
            StartCoroutine(AnimateAnchorsHorizontal(_leftBar,
                new Vector2(_leftBarAnchors[1].y, _leftBarAnchors[1].y) + _rightBarAnchors[_barsCurrentState], 0.8f));
            // While open, the menu stretches from the left bar's min anchor to the right bar's max
            // anchor.
            StartCoroutine(AnimateAnchorsHorizontal(_menu,
                new Vector2(_leftBarAnchors[_barsCurrentState].x, _rightBarAnchors[_barsCurrentState].y), 0.8f));
            
            // Moves the button left by the menu width plus the left bar width divided by 1.2. With
            // a 300-unit menu and a 240-unit bar, it moves 500 units.
            StartCoroutine(MenuButtonAnimation(
                new Vector3(_menuButton.anchoredPosition.x - _menu.rect.width - _leftBar.rect.width / 1.2f, _menuButton.anchoredPosition.y), 
                0.7f, 0.1f));
            
            StartCoroutine(AnimateAnchorsHorizontal(Jousting.instance.GetJoustingButtonRectTransform(), 
                _leftMinigameAnchors[1], 1f));
            StartCoroutine(AnimateAnchorsHorizontal(BlackjackManager.instance.GetBlackJackButtonRectTransform(), 
                _rightMinigameAnchors[1], 1f));
            
            _isMenuOpen = true;

            // CardController is only disabled, and remembered, if it was enabled when the menu
            // opened.
            if (CardController.instance.enabled)
            {
                _wasCardControllerActive = true;
                CardController.instance.enabled = false;
            }
        }
        yield return new WaitForSeconds(1);
        _isMenuAnimationRunning = false;
    }

    /// <summary>
    /// Only the x anchors change; the y anchors are kept. Setting anchoredPosition to zero on every
    /// frame keeps the element glued to its anchors. With a duration of zero or less, the loop is
    /// skipped and the element snaps into place.
    /// </summary>
    private IEnumerator AnimateAnchorsHorizontal(RectTransform target, Vector2 targetAnchors, float duration)
    {
        Vector2 startMin = target.anchorMin;
        Vector2 startMax = target.anchorMax;
        Vector2 endMin = new Vector2(targetAnchors.x, startMin.y);
        Vector2 endMax = new Vector2(targetAnchors.y, startMax.y);

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // The progress is clamped to 1 and then eased with SmoothStep, so motion slows at both
            // ends.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            target.anchorMin = Vector2.Lerp(startMin, endMin, t);
            target.anchorMax = Vector2.Lerp(startMax, endMax, t);
            target.anchoredPosition = Vector2.zero;
            yield return null;
        }

        // The final assignment snaps to the exact target, whatever fraction the last frame
        // reached.
        target.anchorMin = endMin;
        target.anchorMax = endMax;
        target.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Sets min.y and max.y to the same value, so the element's vertical anchor span becomes zero
    /// height.
    /// </summary>
    private IEnumerator AnimateAnchorsVertical(RectTransform target,
        float targetAnchors,
        float duration)
    {
        Vector2 startMin = target.anchorMin;
        Vector2 startMax = target.anchorMax;
        Vector2 endMin = new Vector2(startMin.x, targetAnchors);
        Vector2 endMax = new Vector2(startMax.x, targetAnchors);

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            target.anchorMin = Vector2.Lerp(startMin, endMin, t);
            target.anchorMax = Vector2.Lerp(startMax, endMax, t);
            target.anchoredPosition = Vector2.zero;
            yield return null;
        }

        target.anchorMin = endMin;
        target.anchorMax = endMax;
        target.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// A delay of zero skips the initial wait.
    /// </summary>
    private IEnumerator MenuButtonAnimation(Vector3 targetLocalPosition, float duration, float delay)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        float elapsed = 0f;
        Vector3 startPosition = _menuButton.anchoredPosition;
        float startAngle = _menuButton.localEulerAngles.z;
        // Maps Unity's 0–360 angle into the −180..180 range. For example, 270 becomes −90.
        if (startAngle > 180) startAngle -= 360;
        // Each call rotates the button to the opposite side: a positive start goes to −90, and
        // zero or negative goes to 90.
        float endAngle = startAngle > 0 ? -90f : 90f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            t = Mathf.SmoothStep(0f, 1f, t);
            _menuButton.anchoredPosition = Vector3.Lerp(startPosition, targetLocalPosition, t);
            _menuButton.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(startAngle, endAngle, t));
            yield return null;
        }
        
        _menuButton.anchoredPosition = targetLocalPosition;
        _menuButton.localEulerAngles = new Vector3(0, 0, endAngle);
    }

    public void ShowHideLeftBar(bool isShow)
    {
        _leftBar.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// Targets 0–3 get the tooltip on their right side, and higher targets get it on their left.
    /// </summary>
    public void Tooltip(byte targetIndex, bool isShow)
    {
        if (isShow)
        {
            // The panel is activated before the data checks, so an early return leaves it visible
            // with its previous text.
            _tooltipText.transform.parent.gameObject.SetActive(true);
            if (targetIndex < 4)
            {
                // If that inventory is inactive, the question from entry 0 is shown.
                if (!CardManager.instance.ActiveInventories[targetIndex])
                {
                    if (_tooltipCardTexts[0] == null) return;
                    _tooltipText.text = _tooltipCardTexts[0].question;
                }
                else
                {
                    // The entry is (target+1)/3, and target%3 picks the right answer, left answer
                    // or question. For example, target 2 gives entry 1 and its question, and
                    // target 5 gives entry 2 and its question.
                    byte index = (byte)((targetIndex + 1) / 3);
                    if (index >= _tooltipCardTexts.Length || _tooltipCardTexts[index] == null) return;
                    switch (targetIndex % 3) 
                    {
                        case 0: _tooltipText.text = _tooltipCardTexts[index].rightAnswer; break;
                        case 1: _tooltipText.text = _tooltipCardTexts[index].leftAnswer; break;
                        case 2: _tooltipText.text = _tooltipCardTexts[index].question; break;
                    }
                }
                // The mesh and layout are rebuilt now, so the rect width already reflects the new
                // text before it is used for placement.
                _tooltipText.ForceMeshUpdate();
                var layout = _tooltipText.rectTransform.parent.GetComponent<RectTransform>();
                LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
                // Offsets the tooltip by half its own width plus half the target's width,
                // multiplied by the canvas scaleFactor to convert rect units into transform
                // position units.
                _tooltipText.rectTransform.parent.transform.position = _tooltipsRectTransforms[targetIndex].position + new Vector3(_tooltipText.rectTransform.rect.width / 2f + _tooltipsRectTransforms[targetIndex].rect.width / 2f, 0, 0) * _canvas.scaleFactor;

            }
            else
            {
                byte index = (byte)((targetIndex + 1) / 3);
                if (index >= _tooltipCardTexts.Length || _tooltipCardTexts[index] == null) return;
                switch (targetIndex % 3) 
                {
                    case 0: _tooltipText.text = _tooltipCardTexts[index].rightAnswer; break;
                    case 1: _tooltipText.text = _tooltipCardTexts[index].leftAnswer; break;
                    case 2: _tooltipText.text = _tooltipCardTexts[index].question; break;
                }
                _tooltipText.ForceMeshUpdate();
                var layout = _tooltipText.rectTransform.parent.GetComponent<RectTransform>();
                LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
                // This is the mirror of the right-side placement, with the offset subtracted.
                _tooltipText.rectTransform.parent.transform.position = _tooltipsRectTransforms[targetIndex].position - new Vector3(_tooltipText.rectTransform.rect.width / 2f + _tooltipsRectTransforms[targetIndex].rect.width / 2f, 0, 0) * _canvas.scaleFactor;
            }
        }
        else
        {
            _tooltipText.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Lets other code reach the canvas, for example to read its scaleFactor.
    /// </summary>
    public Canvas GetCanvas()
    {
        return _canvas;
    }
}
