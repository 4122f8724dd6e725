/*
 * Builds the "Player" action map in code with six actions: pointer position and press, a second
 * touch's position and press, mouse scroll, and Escape. Each action is looked up once and cached
 * in a field. Enable and Disable switch the whole map on and off. The Player property hands out a
 * small struct whose properties read those cached fields, so every copy refers to the same
 * InputAction objects.
 */
using UnityEngine.InputSystem;

// The Input System's generated wrapper for the project's "Player" actions, built in code.
public class PlayerInputActions
{
    private readonly InputActionMap _player;
    private readonly InputAction _playerFingerMovement;
    private readonly InputAction _playerFingerPressed;
    private readonly InputAction _playerSecondFingerMovement;
    private readonly InputAction _playerSecondFingerPressed;
    private readonly InputAction _playerScrollWheel;
    private readonly InputAction _playerMenuButtonESC;

    public PlayerInputActions()
    {
        _player = new InputActionMap("Player");
        // "<Pointer>" matches mouse, pen and the primary touch alike, while touch1 below is the
        // second finger on a touchscreen.
        _player.AddAction("FingerMovement", InputActionType.Value, "<Pointer>/position");
        _player.AddAction("FingerPressed", InputActionType.Button, "<Pointer>/press");
        _player.AddAction("SecondFingerMovement", InputActionType.Value, "<Touchscreen>/touch1/position");
        _player.AddAction("SecondFingerPressed", InputActionType.Button, "<Touchscreen>/touch1/press");
        // PassThrough reports every scroll value change directly, without the conflict resolution
        // that Value actions apply.
        _player.AddAction("ScrollWheel", InputActionType.PassThrough, "<Mouse>/scroll/y");
        _player.AddAction("MenuButtonESC", InputActionType.Button, "<Keyboard>/escape");

        // throwIfNotFound makes a name that differs from its AddAction call above fail here in the
        // constructor, instead of leaving a null field.
        _playerFingerMovement = _player.FindAction("FingerMovement", throwIfNotFound: true);
        _playerFingerPressed = _player.FindAction("FingerPressed", throwIfNotFound: true);
        _playerSecondFingerMovement = _player.FindAction("SecondFingerMovement", throwIfNotFound: true);
        _playerSecondFingerPressed = _player.FindAction("SecondFingerPressed", throwIfNotFound: true);
        _playerScrollWheel = _player.FindAction("ScrollWheel", throwIfNotFound: true);
        _playerMenuButtonESC = _player.FindAction("MenuButtonESC", throwIfNotFound: true);
    }

    public void Enable()
    {
        _player.Enable();
    }

    public void Disable()
    {
        _player.Disable();
    }

    /// <summary>
    /// Each read builds a new struct that holds only the wrapper reference.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly PlayerInputActions _wrapper;

        public PlayerActions(PlayerInputActions wrapper)
        {
            _wrapper = wrapper;
        }

        public InputAction FingerMovement => _wrapper._playerFingerMovement;
        public InputAction FingerPressed => _wrapper._playerFingerPressed;
        public InputAction SecondFingerMovement => _wrapper._playerSecondFingerMovement;
        public InputAction SecondFingerPressed => _wrapper._playerSecondFingerPressed;
        public InputAction ScrollWheel => _wrapper._playerScrollWheel;
        public InputAction MenuButtonESC => _wrapper._playerMenuButtonESC;
    }
}
