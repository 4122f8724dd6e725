/*
 * Turns a finger drag into rotation of a tape dial that picks how many soldiers to send, at 20
 * degrees per soldier. A press stores the starting angle and finger position, Update turns the
 * tape by the drag distance while pressed, and a release snaps it to the nearest whole soldier
 * with a short coroutine. SetSoldierNum must be called before dragging, since it sets the upper
 * limit and which number labels show. While enabled, the WorldMap component is switched off, and
 * it is switched back on when this is disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TapeController : MonoBehaviour
{
    /// <summary>
    /// Degrees of rotation per canvas unit of drag.
    /// </summary>
    [SerializeField] private float _tapeSpeed = 0.1f;

    private PlayerInputActions _playerInputActions;
    private InputAction _fingerMovement;
    private InputAction _fingerPressed;
    [SerializeField] Button _mapToolConfrimButton;
    private Vector2 _fingerFirstPosition;
    private Vector2 _fingerPosition;
    private float _firstAngle;
    private bool _isPressed = false;
    int _soldierNum;
    private GameObject[] _numbersOnTape;
    /// <summary>
    /// Degrees between two labels on the tape; angle 0 means zero soldiers.
    /// </summary>
    private const float _degreesPerSoldier = 20;
    private float _tapeAngle;
    public static TapeController instance;

    private void Awake()
    {
        if (instance != null)
        {
            // The duplicate is destroyed, and the rest of Awake is skipped.
            DestroyImmediate(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        _playerInputActions = new PlayerInputActions();
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;

        // Children are the number labels, in order: child i shows the count i.
        _numbersOnTape = new GameObject[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            _numbersOnTape[i] = transform.GetChild(i).gameObject;
        }
    }

    private void Start()
    {
    }

    private void OnEnable()
    {
        _playerInputActions.Enable();
        _fingerPressed.canceled += TouchReleased;
        _fingerPressed.started += TouchPressed;

        if (WorldMap.instance != null)
        {
            WorldMap.instance.enabled = false;
        }
    }

    private void OnDisable()
    {
        _fingerPressed.canceled -= TouchReleased;
        _fingerPressed.started -= TouchPressed;
        _playerInputActions.Disable();

        if (WorldMap.instance != null)
        {
            WorldMap.instance.enabled = true;
        }
    }

    float TapeAngle
    {
        get
        {
            // Kept as set, since Unity's Euler angle reads back within 0..360 and would wrap a
            // negative rotation or a tape of 18 or more soldiers.
            return _tapeAngle;
        }

        set
        {
            _tapeAngle = value;
            transform.localEulerAngles = new Vector3(0, 0, value);
        }
    }

    void Update()
    {
        if (_isPressed == true)
        {
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();
            float reverse = transform.lossyScale.x < 0 ? -1 : 1;
            // Horizontal and vertical drags add up; moving left or down from the start raises the
            // angle, and a negative x scale flips the horizontal part for a mirrored tape.
            float delta = reverse * (_fingerFirstPosition.x - _fingerPosition.x) + (_fingerFirstPosition.y - _fingerPosition.y);

            // Dividing by the canvas scale factor turns screen pixels into canvas units. The range
            // leaves 0.1 inside half a step at each end, so with 3 soldiers the angle stays in
            // -9.9..69.9 and always rounds to 0..3.
            TapeAngle = Mathf.Clamp(_firstAngle + delta * _tapeSpeed / UIManager.instance.GetCanvas().scaleFactor, -(_degreesPerSoldier / 2f) + 0.1f, _soldierNum * _degreesPerSoldier + (_degreesPerSoldier/2f) - 0.1f);
        }
    }

    void TouchPressed(InputAction.CallbackContext context)
    {
        // A snap still running from the last release would keep turning the tape during the drag.
        StopAllCoroutines();
        _firstAngle = TapeAngle;
        _fingerFirstPosition = _fingerMovement.ReadValue<Vector2>();
        _isPressed = true;

        _mapToolConfrimButton.interactable = false;
    }

    void TouchReleased(InputAction.CallbackContext context)
    {
        _isPressed = false;
        _fingerFirstPosition = _fingerMovement.ReadValue<Vector2>();
        // Snaps to the angle of the soldier count the current angle rounds to.
        StartCoroutine(BeOnAAngle(DispatchedSoilderNum() * _degreesPerSoldier));
    }

    private IEnumerator BeOnAAngle(float targetAngle)
    {
        // Confirm is allowed only when at least one soldier is picked.
        _mapToolConfrimButton.interactable = targetAngle > 0;
        // Six equal steps 0.05 s apart, computed from the angle at the start of the snap, so the
        // tape lands on the target in about 0.3 s.
        float step = (targetAngle - TapeAngle) / (6f);

        for (int i = 0; i < 6; i++)
        {
            TapeAngle += step;
            yield return new WaitForSeconds(0.05f);
        }
    }

    public void SetSoldierNum(int sn)
    {
        _soldierNum = sn;
        TapeAngle = sn * _degreesPerSoldier;
        // Shows labels 0..sn and hides the rest; sn must be below the child count, or the index is
        // out of range.
        for (int i = 0; i <= sn; i++)
        {
            _numbersOnTape[i].SetActive(true);
        }

        for (int i = sn+1; i < _numbersOnTape.Length; i++)
        {
            _numbersOnTape[i].SetActive(false);
        }
    }

    public byte DispatchedSoilderNum()
    {
        // Rounds to the nearest step: 29.9 gives floor(39.9 / 20) = 1, while 30 gives 2.
        int result = Mathf.FloorToInt((TapeAngle + (_degreesPerSoldier / 2f)) / _degreesPerSoldier);

        return (byte)Mathf.Clamp(result, 0, _soldierNum);
    }
}
