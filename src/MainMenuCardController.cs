/*
 * Drives a swipeable carousel of map cards on the main menu: the selected card follows a held
 * finger, the neighbouring cards shift and tilt with it, and releasing either changes the selected
 * map, loads it, or snaps everything back. Awake caches the resting positions that every drag and
 * reset is measured against, and the press and release callbacks switch the per-frame drag in
 * Update on and off. Update records a direction code in _cardDirection (0 rest, 1 up, 2 right, 3
 * left), and TouchReleased reads it to decide the outcome. A card change plays an animator and
 * blocks input for 0.4 seconds in CardChanged, then rebuilds the sprites from _mapCardDatas and
 * resets all positions.
 */
using RTLTMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class MainMenuCardController : MonoBehaviour
{
    /// <summary>
    /// Set by the press and release callbacks; Update moves the cards only while it is true.
    /// </summary>
    bool _isPressed = false;

    [SerializeField]    Animator _cardChangingAnimator;
    [SerializeField]    Animator _introductionTextAnimator;

    [SerializeField]    RTLTextMeshPro _nameText;
    [SerializeField]    RTLTextMeshPro _introductionText;

    [SerializeField]    Image _exMapCardImage;
                        /// <summary>
                        /// Taken from this object's own Image in Awake; it shows the map at
                        /// _selectedMapIndex.
                        /// </summary>
                        Image _selectedMapCardImage;
    [SerializeField]    Image _nextMapCardImage;
    /// <summary>
    /// Fourth card used during a change animation; TouchReleased gives it the sprite of the map two
    /// steps away from the old selection.
    /// </summary>
    [SerializeField]    Image _tempMapCardImage;

    [SerializeField]    List<MapCardData> _mapCardDatas;

                        /// <summary>
                        /// Index into _mapCardDatas; it stays within 0..Count-1 because
                        /// TouchReleased moves it only when a neighbour exists in that direction.
                        /// </summary>
                        short _selectedMapIndex;

                        PlayerInputActions _playerInputActions;
                        InputAction _fingerMovement;
                        InputAction _fingerPressed;

                        Animator _playTextAnimator;

                        /// <summary>
                        /// Finger position when the press started; every drag offset in Update is
                        /// measured from it.
                        /// </summary>
                        Vector2 _fingerFirstPoint;
                        Vector2 _fingerPosition;

                        short _cardDirection;

                        Vector3 _defaultPosition;

                        Vector3 _defaultExPosition;
                        Vector3 _defaultNextPosition;
                        Vector3 _defaultTempPosition;

                        /// <summary>
                        /// Both drag threshold and scale, set to one tenth of the card's resting x;
                        /// for a resting x of 540 it is 54, so a sideways swipe registers beyond 54
                        /// units and an up swipe beyond 162.
                        /// </summary>
                        float _initValueToMove;

    public static MainMenuCardController instance; // Instance of the class

    void Awake()
    {
        // A second instance destroys its own object and stops here.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        _playTextAnimator = GetComponentInChildren<Animator>();
        _selectedMapCardImage = GetComponent<Image>();

        _playerInputActions = new PlayerInputActions();

        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;

        // Resting positions are captured once here, and every reset and drag offset is relative to
        // them.
        _defaultPosition = gameObject.transform.position;
        _defaultExPosition = _exMapCardImage.transform.position;
        _defaultNextPosition = _nextMapCardImage.transform.position;
        _defaultTempPosition = _tempMapCardImage.transform.position;

        _initValueToMove = _defaultPosition.x / 10;

        // Index 0 is read at once, so _mapCardDatas must hold at least one entry.
        _selectedMapIndex = 0;
        _introductionText.text = _mapCardDatas[_selectedMapIndex].mapIntroduction;
        _nameText.text = _mapCardDatas[_selectedMapIndex].mapName;

        SetupMapCards();

        Debug.Log(_mapCardDatas.Count);
    }

    void OnEnable()
    {
        // Handlers attach after the actions are enabled and detach before they are disabled,
        // keeping the pair symmetric.
        _playerInputActions.Enable();
        _fingerPressed.canceled += TouchReleased;
        _fingerPressed.started += TouchPressed;
    }


    void OnDisable()
    {
        _fingerPressed.canceled -= TouchReleased;
        _fingerPressed.started -= TouchPressed;
        _playerInputActions.Disable();
    }

    void Update()
    {
        if (_isPressed)
        {
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();

            // Vertical offset is a twentieth of the finger's y travel, clamped to three times
            // _initValueToMove either way; the check further down may reset it in the same frame.
            transform.position = new Vector3(transform.position.x, _defaultPosition.y + Mathf.Clamp((_fingerPosition.y - _fingerFirstPoint.y) / 20, -3 * _initValueToMove, 3 * _initValueToMove), 0);

            // Right drag beyond the threshold: with _initValueToMove 54 and a 454-unit drag the
            // excess is 400, giving the 10 degree clockwise tilt cap and a 40-unit shift right;
            // the previous card also rises toward the selected card's height while the next card
            // tilts further.
            if (_fingerPosition.x - _fingerFirstPoint.x > _initValueToMove)
            {
                transform.eulerAngles = new Vector3(0, 0, -Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 40, 0, 10));
                transform.position = new Vector3(_defaultPosition.x + Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10, 0, 100), transform.position.y, 0);
                _exMapCardImage.transform.eulerAngles = new Vector3(0, 0, -Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 200 + -2, -2, 2));
                _exMapCardImage.transform.position = new Vector3(_defaultExPosition.x + Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10, 0, 100), _defaultExPosition.y + Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x) / 15, 0, _defaultPosition.y - _defaultExPosition.y), 0);
                _nextMapCardImage.transform.eulerAngles = new Vector3(0, 0, -Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 20 + 2, 2, 10));
                _nextMapCardImage.transform.position = new Vector3(_defaultNextPosition.x + Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10, 0, 100), _nextMapCardImage.transform.position.y, 0);

                _cardDirection = 2; // RightCard
            }
            else if (_fingerFirstPoint.x - _fingerPosition.x > _initValueToMove)
            {
                transform.eulerAngles = new Vector3(0, 0, Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 40, 0, 10));
                transform.position = new Vector3(_defaultPosition.x - Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10, 0, 100), transform.position.y, 0);
                _exMapCardImage.transform.eulerAngles = new Vector3(0, 0, Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 20 + 2, 2, 10));
                _exMapCardImage.transform.position = new Vector3(_defaultExPosition.x - Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10, 0, 100), _exMapCardImage.transform.position.y, 0);
                _nextMapCardImage.transform.eulerAngles = new Vector3(0, 0, Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 200 - 2, -2, 2));
                _nextMapCardImage.transform.position = new Vector3(_defaultNextPosition.x - Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10, 0, 100), _defaultNextPosition.y + Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x) / 15, 0, _defaultPosition.y - _defaultNextPosition.y), 0);

                _cardDirection = 3; // LeftCard
            }
            else
            {
                // Inside the dead zone the cards return to rest horizontally and the direction
                // resets to 0 before the vertical check below.
                BackToDefaultXPos();
            }

            // Checked after the sideways branches, so an upward swipe past three thresholds
            // replaces a left or right direction with 1.
            if (_fingerPosition.y - _fingerFirstPoint.y > _initValueToMove * 3)
            {
                _cardDirection = 1; // UpSide
                _playTextAnimator.SetBool("IsPlay", true);
                Debug.Log("Up");
            }
            else if (_fingerFirstPoint.y - _fingerPosition.y <= _initValueToMove * 2)
            {
                SelectedMapBackToDefaultYPos();
            }
        }
    }

    private void BackToDefaultXPos()
    {
        transform.eulerAngles = new Vector3(0, 0, 0);
        transform.position = new Vector3(_defaultPosition.x, transform.position.y);
        _exMapCardImage.transform.position = _defaultExPosition;
        _exMapCardImage.transform.eulerAngles = new Vector3(0, 0, 2);
        _nextMapCardImage.transform.position = _defaultNextPosition;
        _nextMapCardImage.transform.eulerAngles = new Vector3(0, 0, -2);

        _cardDirection = 0; // Default
    }

    /// <summary>
    /// Full reset that also moves the temporary card home and clears the play-text flag, used after
    /// releases and card changes.
    /// </summary>
    private void BackToDefaultPos()
    {
        transform.position = _defaultPosition;
        transform.eulerAngles = Vector3.zero;
        _exMapCardImage.transform.position = _defaultExPosition;
        _exMapCardImage.transform.eulerAngles = new Vector3(0, 0, 2);
        _nextMapCardImage.transform.position = _defaultNextPosition;
        _nextMapCardImage.transform.eulerAngles = new Vector3(0, 0, -2);
        _tempMapCardImage.transform.position = _defaultTempPosition;

        _cardDirection = 0; // Default
        _playTextAnimator.SetBool("IsPlay", false);
    }

    /// <summary>
    /// Clears only an up direction, so a left or right choice made this frame is kept.
    /// </summary>
    private void SelectedMapBackToDefaultYPos()
    {
        if (_cardDirection == 1) 
        {
            _cardDirection = 0;
        }
        _playTextAnimator.SetBool("IsPlay", false);
        transform.position = new Vector3(transform.position.x, _defaultPosition.y);
    }

    private void TouchPressed(InputAction.CallbackContext context)
    {
        // Reads the pointer position at the moment the press starts.
        _fingerFirstPoint = _fingerMovement.ReadValue<Vector2>();
        _isPressed = true;
    }

    private void TouchReleased(InputAction.CallbackContext context)
    {
        // Stops the drag in Update before the outcome below acts on _cardDirection.
        _isPressed = false;

        switch (_cardDirection)
        {  
            case 0: BackToDefaultPos();                       break; 
            // Passes the selected index plus one, so map 0 asks for scene build index 1.
            case 1: MainMenuManager.instance.LoadMap(_selectedMapIndex + 1);     break; 
            // A left swipe advances to the next map; at the last map it only snaps back.
            case 3:
                if (_selectedMapIndex < _mapCardDatas.Count - 1)
                {
                    _selectedMapIndex++;

                    // The temporary card previews the map after the new selection and is hidden
                    // when the new selection is the last one.
                    if (_selectedMapIndex < _mapCardDatas.Count - 1)
                    {
                        _tempMapCardImage.gameObject.SetActive(true);
                        _tempMapCardImage.sprite = _mapCardDatas[_selectedMapIndex + 1].mapSprite;
                    }
                    else
                    {
                        _tempMapCardImage.gameObject.SetActive(false);
                    }

                    _cardChangingAnimator.enabled = true;
                    _cardChangingAnimator.SetTrigger("Next");

                    StartCoroutine(CardChanged());
                }
                else
                {
                    BackToDefaultPos();
                }
                break;
            // A right swipe goes back one map, mirroring the case above with the "Ex" trigger and
            // the map before the new selection.
            case 2:
                if (_selectedMapIndex > 0)
                {
                    _selectedMapIndex--;

                    if (_selectedMapIndex > 0)
                    {
                        _tempMapCardImage.gameObject.SetActive(true);
                        _tempMapCardImage.sprite = _mapCardDatas[_selectedMapIndex - 1].mapSprite;
                    }
                    else
                    {
                        _tempMapCardImage.gameObject.SetActive(false);
                    }

                    _cardChangingAnimator.enabled = true;
                    _cardChangingAnimator.SetTrigger("Ex");

                    StartCoroutine(CardChanged());
                }
                else
                {
                    BackToDefaultPos();
                }
                break;
        }
    }

    /// <summary>
    /// Texts switch at once while input is disabled for 0.4 seconds so no new drag can start during
    /// the animation; afterwards the animator is turned off before sprites and positions are
    /// rebuilt for the new index.
    /// </summary>
    private IEnumerator CardChanged()
    {
        _introductionText.text = _mapCardDatas[_selectedMapIndex].mapIntroduction;
        _nameText.text = _mapCardDatas[_selectedMapIndex].mapName;
        _introductionTextAnimator.SetTrigger("ShowQuestion");

        _playerInputActions.Disable();
        yield return new WaitForSeconds(0.4f);

        _cardChangingAnimator.enabled = false;
        _playerInputActions.Enable();
        SetupMapCards();
        BackToDefaultPos();
    }

    void SetupTexts()
    {
    }

    /// <summary>
    /// Fills the three visible cards around _selectedMapIndex; with three maps and index 2 the
    /// previous card shows map 1 and the next card is hidden.
    /// </summary>
    void SetupMapCards()
    {
        _selectedMapCardImage.sprite = _mapCardDatas[_selectedMapIndex].mapSprite;
        if (_selectedMapIndex != 0)
        {
            _exMapCardImage.gameObject.SetActive(true);
            _exMapCardImage.sprite = _mapCardDatas[_selectedMapIndex - 1].mapSprite;
        }
        else
        {
            _exMapCardImage.gameObject.SetActive(false);
        }

        if (_selectedMapIndex < _mapCardDatas.Count - 1)
        {
            _nextMapCardImage.gameObject.SetActive(true);
            _nextMapCardImage.sprite = _mapCardDatas[_selectedMapIndex + 1].mapSprite;
        }
        else
        {
            _nextMapCardImage.gameObject.SetActive(false);
        }
    }
}
