/*
 * Connects a touch-device controller to the game. Layout button callbacks update steering,
 * pending-action flags and a four-direction menu joystick, and game code polls these and clears
 * the flags. Start subscribes to the layout-created and device state events, and OnDestroy
 * unsubscribes from them. After a layout exists, Update picks up the controller device and chooses
 * which button set is visible; UpdateControlMode must be called again whenever the game state or
 * pause changes. Steering combines device tilt with the held left and right buttons.
 */
using System;
using UnityEngine;
using ObtaNo;
using ObtaNo.IO;

public class ObtaNoInterface : MonoBehaviour
{
    /// <summary>
    /// These are display object names in the device layout. The menu set is hidden while the
    /// gameplay set shows, and the other way round.
    /// </summary>
    public string[] ButtonNames_Menu = new string[] { "Menu_Up", "Menu_Down", "Menu_Left", "Menu_Right", "Menu_Action" };
    public string[] ButtonNames_Gameplay = new string[] { "Left", "Right", "Action", "Pause", "Tilt" };

    /// <summary>
    /// Net button steering: each held right adds 1 and each held left subtracts 1, so holding both
    /// gives 0.
    /// </summary>
    float steeringValue;
    /// <summary>
    /// These stay latched until the game calls the matching Clear method. The gameplay action
    /// latches on press and the menu action on release.
    /// </summary>
    bool bPendingAction = false;
    bool bPendingMenuAction = false;
    /// <summary>
    /// Holds up, down, left and right, in that order, with 1 meaning held.
    /// </summary>
    private int[] joystickState = new int[4];

    public ConnectionState currentState = ConnectionState.STATE_UNINITIALIZED;
    public ObtaNo.Devices.TouchDevice device;
    /// <summary>
    /// Set by the layout-created event. It gates Update, UpdateControlMode and SetButtonsVisible.
    /// </summary>
    private bool layoutCreated = false;
    /// <summary>
    /// When false, SteeringValue ignores device tilt. The Tilt button toggles it.
    /// </summary>
    private bool tiltActive = true;
    private Texture2D tiltOffImage;
    private Texture2D tiltOnImage;

    // Use this for initialization
    void Start()
    {
        SettingsManager.SetRequiredVersion(new System.Version(1, 5, 0));
        BMControlScheme.Instance.OnDeviceLayoutCreated += HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
        BMConnection.getInstance().DeviceStateChange += OnDeviceStateChange;
    }

    void OnDestroy()
    {
        // Detaches the same handlers that Start attached, so the singletons stop calling this
        // component after it is destroyed.
        BMControlScheme.Instance.OnDeviceLayoutCreated -= HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
        BMConnection.getInstance().DeviceStateChange -= OnDeviceStateChange;
    }

    public void Init(Texture2D tiltUpButton, Texture2D tiltDownButton)
    {
        tiltOnImage = tiltUpButton;
        tiltOffImage = tiltDownButton;
    }

    public void onSteerRight(String ButtonState)
    {
        // Any state other than down counts as a release and undoes the earlier press.
        if (ButtonState == BMButtonStates.DOWN_STATE)
            steeringValue++;
        else
            steeringValue--;
    }

    public void SetKeyboardMode(bool on)
    {
        if (on)
        {
            BMConnection.getInstance().SetControlMode(device, ControlMode.CONTROLMODE_NORMAL);
        }
    }

    public void IsConnected()
    {
    }

    public void onSteerLeft(String ButtonState)
    {

        if (ButtonState == BMButtonStates.DOWN_STATE)
            steeringValue--;
        else
            steeringValue++;
    }

    public void onAction(String ButtonState)
    {

        if (ButtonState == BMButtonStates.DOWN_STATE)
        {
            bPendingAction = true;
        }
    }

    public void onMenuUp(String ButtonState)
    {
        joystickState[0] = ButtonState == BMButtonStates.DOWN_STATE ? 1 : 0;
    }

    public void onMenuDown(String ButtonState)
    {
        joystickState[1] = ButtonState == BMButtonStates.DOWN_STATE ? 1 : 0;
    }

    public void onMenuLeft(String ButtonState)
    {
        joystickState[2] = ButtonState == BMButtonStates.DOWN_STATE ? 1 : 0;
    }

    public void onMenuRight(String ButtonState)
    {
        joystickState[3] = ButtonState == BMButtonStates.DOWN_STATE ? 1 : 0;
    }

    public void onMenuAction(String ButtonState)
    {
        // Latches on release, unlike onAction, which latches on press.
        if (ButtonState == BMButtonStates.UP_STATE)
        {
            bPendingMenuAction = true;
        }
    }

    public void onPause(String ButtonState)
    {
        if (ButtonState == BMButtonStates.UP_STATE)
        {
            GameState.Instance().mPlayer.GetComponent<RaceTheSunHUD>().SetPaused(true);
        }
    }

    public void onToggleTilt(String ButtonState)
    {
        if (ButtonState == BMButtonStates.UP_STATE)
        {
            // Flips tilt, then swaps both images of the Tilt button and pushes the changed scheme
            // so the device shows the new state.
            tiltActive = !tiltActive;

            Texture2D newImage = tiltActive ? tiltOnImage : tiltOffImage;

            BMControlLayout layout = BMControlScheme.Instance.GetLayoutForDevice(device);
            if (layout != null)
            {
                BMDisplayObject button = layout.GetDisplayObject("Tilt");
                if (button != null)
                {
                    button.DownImage = newImage;
                    button.UpImage = newImage;

                    BMConnection.getInstance().UpdateControlScheme(device);
                }
            }
        }
    }

    public bool IsPendingAction()
    {
        return bPendingAction;
    }

    public bool IsPendingMenuAction()
    {
        return bPendingMenuAction;
    }

    public void ClearPendingAction()
    {
        bPendingAction = false;
    }

    public void ClearPendingMenuAction()
    {
        bPendingMenuAction = false;
    }

    public Vector2 GetMenuJoystick()
    {
        Vector2 vec = Vector2.zero;

        // Opposite directions cancel: holding up and down gives y = 0, and holding up and right
        // gives (1, 1).
        if (joystickState[0] != 0)
            vec.y++;

        if (joystickState[1] != 0)
            vec.y--;

        if (joystickState[2] != 0)
            vec.x--;

        if (joystickState[3] != 0)
            vec.x++;

        return vec;
    }

    // Update is called once per frame
    void Update()
    {
        // Polls until a controller's layout has been made, then sets the button mode once. Later
        // game-state changes need an explicit UpdateControlMode call.
        if (device == null && layoutCreated)
        {
            // Nothing in this class clears device, so this lookup repeats only until a controller
            // appears.
            device = BMConnection.ControllerDevice;
            if (device != null)
            {
                UpdateControlMode();
            }
        }
    }

    public void UpdateControlMode()
    {
        if (device != null && layoutCreated)
        {
            GameState state = GameState.Instance();

            // Menu buttons show whenever the game isn't in play or the player is paused; otherwise
            // gameplay buttons show.
            if (state.mCurrentState != CurrentGameState.GS_Playing || state.mPlayer.Paused())
            {
                Debug.Log("Setting Navigation control mode");
                SetButtonsVisible(device, ButtonNames_Gameplay, false);
                SetButtonsVisible(device, ButtonNames_Menu, true);
            }
            else
            {
                Debug.Log("Setting GamePad control mode");
                SetButtonsVisible(device, ButtonNames_Gameplay, true);
                SetButtonsVisible(device, ButtonNames_Menu, false);
            }
        }
    }

    public float SteeringValue()
    {
        if (device != null)
        {
            // Tilt on y is negated and scaled so 0.5 means full. A factor of 0.25 gives 0.5, and
            // 0.5 or more saturates at 1 with its sign kept.
            float accelFactor = tiltActive ? -device.acceleration.y : 0.0f;
            float value = Mathf.Clamp01(Mathf.Abs(accelFactor) / 0.5f);
            float sign = Mathf.Sign(accelFactor) * value;

            // Buttons add on top of tilt, so the result can pass 1. For example, a tilt of 0.5
            // plus a held right gives 1.5.
            return sign + steeringValue;
        }
        return 0.0f;
    }

    public void SetLogoPos(Vector2 pos)
    {
        BMConnection.getInstance().SetLogoPosition(pos);
    }

    public void SetLogoVisible(bool visible)
    {
        BMConnection.getInstance().SetLogoVisible(visible);
    }

    void SetButtonsVisible(ObtaNo.Devices.TouchDevice theDevice, string[] ButtonNames, bool bVisible)
    {
        if (layoutCreated)
        {
            BMControlLayout layout = BMControlScheme.Instance.GetLayoutForDevice(device);
            if (layout != null)
            {
                // Buttons missing from the layout are skipped, and the scheme is sent to the
                // device once after all changes.
                foreach (string theButtonName in ButtonNames)
                {
                    if (layout.GetDisplayObject(theButtonName) != null)
                        layout.GetDisplayObject(theButtonName).hidden = !bVisible;
                }
                BMConnection.getInstance().UpdateControlScheme(device);
            }
        }
    }

    void HandleBMControlSchemeInstanceOnDeviceLayoutCreated (ObtaNo.BMDevice device, BMControlLayout layout)
    {
        layoutCreated = true;

        // Asks for orientation updates every 1/60 second, which is about one per frame at 60 fps.
        BMConnection.getInstance().SetOrientationInterval(device, 1 / 60f);
    }

    public void OnDeviceStateChange(
        INetConnection connection,
        ObtaNo.BMDevice device,
        ConnectionState fromState,    // The previous state the device was in.
        ConnectionState toState)    // The new state that the device has now transitioned to.
    {

        // Both groups of states only break, so the one effect here is recording toState in
        // currentState.
        switch (toState)
        {
            case ConnectionState.STATE_CONNECTED:
            case ConnectionState.STATE_RECONNECTED:
            case ConnectionState.STATE_CONNECTING:
                {
                    break;
                }
            case ConnectionState.STATE_DISCONNECTED:
            case ConnectionState.STATE_UNINITIALIZED:
            case ConnectionState.STATE_RECONNECTING:
                {
                    break;
                }
        }

        currentState = toState;
    }
}
