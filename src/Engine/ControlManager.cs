using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Reads the four controllers once a frame and keeps the previous frame's state, so a button can
/// be told pressed (this frame only) from held. The keyboard stands in for controller one: arrow
/// keys are the left stick and d-pad, A, B, X and Y those buttons, Enter is Start and Escape Back.
/// </summary>
public static class ControlManager
{
    private const int CONTROLLER_COUNT = 4;

    /// <summary>
    /// How much vibration fades away each second.
    /// </summary>
    private const float VIBRATION_FADE = 2.0f;

    private static readonly Dictionary<Buttons, Keys> m_keyboardButtons = new Dictionary<Buttons, Keys>
    {
        { Buttons.A, Keys.A }, { Buttons.B, Keys.B }, { Buttons.X, Keys.X }, { Buttons.Y, Keys.Y },
        { Buttons.Start, Keys.Enter }, { Buttons.Back, Keys.Escape },
        { Buttons.DPadUp, Keys.Up }, { Buttons.DPadDown, Keys.Down },
        { Buttons.DPadLeft, Keys.Left }, { Buttons.DPadRight, Keys.Right },
        { Buttons.LeftThumbstickUp, Keys.Up }, { Buttons.LeftThumbstickDown, Keys.Down },
        { Buttons.LeftThumbstickLeft, Keys.Left }, { Buttons.LeftThumbstickRight, Keys.Right },
    };

    private static GamePadState[] m_pads = new GamePadState[CONTROLLER_COUNT];
    private static GamePadState[] m_lastPads = new GamePadState[CONTROLLER_COUNT];
    private static KeyboardState m_keys;
    private static KeyboardState m_lastKeys;
    private static float[] m_vibration = new float[CONTROLLER_COUNT];

    /// <summary>
    /// Where the keyboard is read from; tests hand in their own keys.
    /// </summary>
    internal static Func<KeyboardState> KeyboardSource = Keyboard.GetState;

    /// <summary>
    /// The controller that drives the menus; -1 until one presses A or Start on the title screen.
    /// </summary>
    public static int ActiveMenuIndex { get; set; }

    public static void Initialize()
    {
        ActiveMenuIndex = -1;
    }

    /// <summary>
    /// Polls every controller and the keyboard, and lets each controller's vibration fade.
    /// </summary>
    public static void UpdateInput(GameTime gameTime)
    {
        m_lastKeys = m_keys;
        m_keys = KeyboardSource();
        float fade = VIBRATION_FADE * (float)gameTime.ElapsedGameTime.TotalSeconds;
        for (int i = 0; i < CONTROLLER_COUNT; i++)
        {
            m_lastPads[i] = m_pads[i];
            m_pads[i] = GamePad.GetState(GetPlayerIndex(i));
            m_vibration[i] = Math.Max(0, m_vibration[i] - fade);
            GamePad.SetVibration(GetPlayerIndex(i), m_vibration[i], m_vibration[i]);
        }
    }

    /// <summary>
    /// The first controller that pressed A or Start this frame, or -1.
    /// </summary>
    public static int DetectInput()
    {
        for (int i = 0; i < CONTROLLER_COUNT; i++)
        {
            if (PressedButton(i, Buttons.A) || PressedButton(i, Buttons.Start))
                return i;
        }
        return -1;
    }

    public static PlayerIndex GetPlayerIndex(int index)
    {
        return (PlayerIndex)index;
    }

    public static int GetControllerIndex(PlayerIndex player)
    {
        return (int)player;
    }

    /// <summary>
    /// True if the controller is connected; controller one always is, through the keyboard.
    /// </summary>
    public static bool ControlConn(int index)
    {
        return index == 0 || m_pads[index].IsConnected;
    }

    public static bool HoldingButton(int index, Buttons button)
    {
        return IsDown(m_pads[index], m_keys, index, button);
    }

    /// <summary>
    /// True only on the frame the button goes down.
    /// </summary>
    public static bool PressedButton(int index, Buttons button)
    {
        return IsDown(m_pads[index], m_keys, index, button) && !IsDown(m_lastPads[index], m_lastKeys, index, button);
    }

    public static bool PressedActivate(int index)
    {
        return PressedButton(index, Buttons.A);
    }

    public static bool PressedStart(int index)
    {
        return PressedButton(index, Buttons.Start);
    }

    public static bool PressedBackButton(int index)
    {
        return PressedButton(index, Buttons.Back);
    }

    public static bool PressedUp(int index)
    {
        return PressedButton(index, Buttons.DPadUp) || PressedButton(index, Buttons.LeftThumbstickUp);
    }

    public static bool PressedDown(int index)
    {
        return PressedButton(index, Buttons.DPadDown) || PressedButton(index, Buttons.LeftThumbstickDown);
    }

    public static bool PressedLeft(int index)
    {
        return PressedButton(index, Buttons.DPadLeft) || PressedButton(index, Buttons.LeftThumbstickLeft);
    }

    public static bool PressedRight(int index)
    {
        return PressedButton(index, Buttons.DPadRight) || PressedButton(index, Buttons.LeftThumbstickRight);
    }

    /// <summary>
    /// 0 to 1 for Buttons.LeftTrigger or Buttons.RightTrigger.
    /// </summary>
    public static float TriggerVal(int index, Buttons trigger)
    {
        if (trigger == Buttons.LeftTrigger)
            return m_pads[index].Triggers.Left;
        return m_pads[index].Triggers.Right;
    }

    /// <summary>
    /// The left stick, Y positive when pushed up; on controller one the arrow keys add to it.
    /// </summary>
    public static Vector2 LeftStick(int index)
    {
        Vector2 stick = m_pads[index].ThumbSticks.Left;
        if (index == 0)
        {
            if (m_keys.IsKeyDown(Keys.Left)) stick.X -= 1;
            if (m_keys.IsKeyDown(Keys.Right)) stick.X += 1;
            if (m_keys.IsKeyDown(Keys.Up)) stick.Y += 1;
            if (m_keys.IsKeyDown(Keys.Down)) stick.Y -= 1;
            if (stick.LengthSquared() > 1)
                stick.Normalize();
        }
        return stick;
    }

    public static Vector2 RightStick(int index)
    {
        return m_pads[index].ThumbSticks.Right;
    }

    /// <summary>
    /// Sets the controller's vibration, which then fades away by itself.
    /// </summary>
    public static void SetVibration(int index, float amount)
    {
        m_vibration[index] = MathHelper.Clamp(amount, 0, 1);
    }

    private static bool IsDown(GamePadState pad, KeyboardState keys, int index, Buttons button)
    {
        Keys key;
        return pad.IsButtonDown(button) || (index == 0 && m_keyboardButtons.TryGetValue(button, out key) && keys.IsKeyDown(key));
    }
}
