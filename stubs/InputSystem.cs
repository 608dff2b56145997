// Stand-in for Unity's Input System: a keyboard and a mouse whose buttons the host presses and
// releases. A control is pressed or released "this frame" when the host changed it in the current frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        Space, Enter, Tab, Backspace, Escape,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class Keyboard
    {
        /// <summary>Null when no keyboard is connected.</summary>
        public static Keyboard current = new Keyboard();

        private readonly Dictionary<Key, ButtonControl> keys = new Dictionary<Key, ButtonControl>();

        public Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                keys[key] = new ButtonControl();
            }
        }

        public ButtonControl this[Key key] => keys[key];
    }

    public class Mouse
    {
        /// <summary>Null when no mouse is connected.</summary>
        public static Mouse current = new Mouse();

        public ButtonControl leftButton = new ButtonControl();
        public ButtonControl rightButton = new ButtonControl();
        public ButtonControl middleButton = new ButtonControl();
        public ButtonControl backButton = new ButtonControl();
        public ButtonControl forwardButton = new ButtonControl();
        public Vector2Control scroll = new Vector2Control();
        public Vector2Control delta = new Vector2Control();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private int changedFrame = -1;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && changedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => !isPressed && changedFrame == Time.frameCount;

        /// <summary>Called by the host.</summary>
        public void SetPressed(bool pressed)
        {
            if (pressed != isPressed)
            {
                isPressed = pressed;
                changedFrame = Time.frameCount;
            }
        }
    }

    public class Vector2Control
    {
        /// <summary>Set by the host each frame.</summary>
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }
}
