// The example host: plays MelonLoader's part (finds the mod by its MelonInfo, patches it with Harmony,
// initialises it and calls it every frame) and the game's (builds the opening and asks the game's
// controller queries every frame). The tests drive the same class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Il2Cpp;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using Controller = Il2Cpp.VRInputManager.Controller;
using Axis = Il2Cpp.VRInputManager.Axis;

namespace SuperFlat.Example
{
    public record AxisReading(bool Press, bool Down, bool Up, float Value)
    {
        public override string ToString() => FormattableString.Invariant($"press {Press} down {Down} up {Up} value {Value:F2}");
    }

    /// <summary>What the game read of one hand in the last frame.</summary>
    public record HandReading(AxisReading Trigger, AxisReading Grip, Vector3 Local, Vector3 Raw)
    {
        public override string ToString() => $"trigger {Trigger} | grip {Grip} | local {Local} raw {Raw}";
    }

    /// <summary>
    /// Stands in for both the loader and the game around one mod instance: the constructor builds
    /// the scene and loads the mod, and each command from Run drives whole frames through Frame,
    /// after which Report prints the resulting state.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Each frame advances unscaled time by this much, so a command of 60 frames moves the
        /// clock by one second.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        public readonly MelonMod Mod;
        public readonly CameraRig Rig;
        public readonly VRHeadset Headset;
        public readonly UnityXRManager XR;
        public readonly VRInputManager Input;
        /// <summary>
        /// Filled in Frame between the mod's OnUpdate and OnLateUpdate, so they show what the
        /// game's queries answered after the mod's update ran.
        /// </summary>
        public HandReading Left, Right;

        /// <summary>
        /// Holds the controls that were down in the previous frame, so that the next frame can
        /// release the ones its command no longer holds; it never contains null.
        /// </summary>
        private HashSet<ButtonControl> pressed = new HashSet<ButtonControl>();

        public Host()
        {
            // The game's opening: the launch screen, the rig at the origin, the hands, and the headset
            // prop lying a metre in front of the player.
            new VRLaunch();
            // The rig must exist before Child is called, because each child is parented to
            // Rig.transform; adding the CameraRig component also sets its singleton Instance
            // through Awake.
            Rig = new GameObject("CameraRig").AddComponent<CameraRig>();
            Rig.UnityXRHmdTransform = Child("UnityXRHmd");
            Rig.Head = Child("Head");
            Rig.UnityXRLeftControllerTransform = Child("UnityXRLeftController");
            Rig.UnityXRRightControllerTransform = Child("UnityXRRightController");
            Input = new VRInputManager { HandsPrepared = true };
            new VRHandController();
            new VRHandController();
            XR = new UnityXRManager();
            GameObject headset = new GameObject("VRHeadset");
            // At one metre from the head, which starts at the origin, the prop is well beyond the
            // 0.2 m that HasBeenPutOn needs.
            headset.transform.position = new Vector3(0f, 0.1f, 1f);
            headset.AddComponent<Collider>().size = new Vector3(0.2f, 0.1f, 0.2f);
            headset.AddComponent<Rigidbody>();
            Headset = headset.AddComponent<VRHeadset>();

            // MelonLoader's part.
            Assembly assembly = Assembly.Load("SuperFlat");
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            // The class is chosen by the assembly's MelonInfo attribute, not by name.
            Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            // Patching comes before OnInitializeMelon, so the mod's postfixes already change the
            // ActionInputSystem answers on its first frame.
            new Harmony(info.Name).PatchAll(assembly);
            Mod.OnInitializeMelon();
        }

        private Transform Child(string name)
        {
            Transform child = new GameObject(name).transform;
            child.parent = Rig.transform;
            return child;
        }

        /// <summary>
        /// Runs a command line: "N [names…] [look=dx,dy] [scroll=y] [unfocused]" runs N frames with
        /// those keys or mouse buttons held, and "reload" loads the preferences file again. Returns the state after the last frame, or null for a
        /// blank line or a comment.
        /// </summary>
        public string Run(string line)
        {
            // Text after '#' is dropped and repeated spaces give no empty words, so "30 W  # walk"
            // yields just "30" and "W".
            string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return null;
            }
            if (words[0] == "reload")
            {
                Reload();
                return "preferences loaded";
            }
            // A non-number here throws FormatException, which Program catches and reports for that
            // line.
            int frames = int.Parse(words[0], CultureInfo.InvariantCulture);
            List<ButtonControl> held = new List<ButtonControl>();
            Vector2 look = default;
            float scroll = 0f;
            bool focused = true;
            foreach (string word in words.Skip(1))
            {
                if (word.StartsWith("look="))
                {
                    string[] xy = word.Substring(5).Split(',');
                    // A look word without a comma, such as "look=3", leaves xy with one element
                    // and throws IndexOutOfRangeException.
                    look = new Vector2(Number(xy[0]), Number(xy[1]));
                }
                else if (word.StartsWith("scroll="))
                {
                    scroll = Number(word.Substring(7));
                }
                else if (word == "unfocused")
                {
                    focused = false;
                }
                else
                {
                    // May add null when the device is missing; Frame filters those out.
                    held.Add(Control(word));
                }
            }
            for (int i = 0; i < frames; i++)
            {
                Frame(held, look, scroll, focused);
            }
            return Report();
        }

        /// <summary>What MelonLoader does when the preferences file changes.</summary>
        public void Reload()
        {
            MelonPreferences.Load();
            Mod.OnPreferencesLoaded();
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>The key or mouse button of that name, or null while its device is missing.</summary>
        private static ButtonControl Control(string name)
        {
            Mouse mouse = Mouse.current;
            switch (name)
            {
                case "Mouse0": return mouse?.leftButton;
                case "Mouse1": return mouse?.rightButton;
                case "Mouse2": return mouse?.middleButton;
                case "Mouse3": return mouse?.backButton;
                case "Mouse4": return mouse?.forwardButton;
            }
            // Key names match without regard to case, so "space" gives Key.Space; an unknown name
            // throws ArgumentException.
            Key key = Enum.Parse<Key>(name, ignoreCase: true);
            return Keyboard.current?[key];
        }

        private void Frame(List<ButtonControl> held, Vector2 look, float scroll, bool focused)
        {
            // Time must advance before any SetPressed call, so a control changed below is stamped
            // with this frame's number and reports wasPressedThisFrame during it.
            Time.Advance(FrameTime);
            Application.isFocused = focused;
            // SetPressed only restamps a control whose state changes, so a key held across frames
            // or commands reports a press in its first frame only; for "3 Space" that is frame 1
            // of the three.
            foreach (ButtonControl control in pressed.Where(c => !held.Contains(c)))
            {
                control.SetPressed(false);
            }
            pressed = new HashSet<ButtonControl>(held.Where(c => c != null));
            foreach (ButtonControl control in pressed)
            {
                control.SetPressed(true);
            }
            if (Mouse.current != null)
            {
                // Both values are written every frame, so a command without look= or scroll= sets
                // them to zero rather than keeping the previous command's.
                Mouse.current.delta.value = look;
                Mouse.current.scroll.value = new Vector2(0f, scroll);
            }
            // The hands are read between the two update calls.
            Mod.OnUpdate();
            Left = Read(Controller.Left);
            Right = Read(Controller.Right);
            Mod.OnLateUpdate();
        }

        /// <summary>
        /// The velocity fields mix two sources: the local velocity comes from the static
        /// ActionInputSystem query and the raw velocity from the VRInputManager instance.
        /// </summary>
        private HandReading Read(Controller controller) => new HandReading(
            Read(controller, Axis.Trigger), Read(controller, Axis.Grip),
            ActionInputSystem.GetLocalVelocity(controller), Input.GetRawVelocity(controller));

        private static AxisReading Read(Controller controller, Axis axis) => new AxisReading(
            ActionInputSystem.GetPress(controller, axis), ActionInputSystem.GetPressDown(controller, axis),
            ActionInputSystem.GetPressUp(controller, axis), ActionInputSystem.GetValue(controller, axis));

        /// <summary>Degrees in (-180, 180].</summary>
        public static float Signed(float degrees) => degrees > 180f ? degrees - 360f : degrees;

        /// <summary>
        /// Each line is one part of the state, with headings and pitch passed through Signed.
        /// </summary>
        public string Report()
        {
            Transform hmd = Rig.UnityXRHmdTransform;
            return string.Join(Environment.NewLine,
                FormattableString.Invariant($"frame {Time.frameCount} t={Time.unscaledTime:F2}s scene {SceneManager.GetActiveScene().name} cursor {Cursor.lockState} visible {Cursor.visible}"),
                FormattableString.Invariant($"rig {Rig.transform.position} heading {Signed(Rig.transform.eulerAngles.y):F1} head y {hmd.position.y:F2} pitch {Signed(hmd.localRotation.eulerAngles.x):F1}"),
                $"hands left {Rig.UnityXRLeftControllerTransform.position} right {Rig.UnityXRRightControllerTransform.position}",
                $"left  {Left}",
                $"right {Right}",
                $"dev movement {CameraRig._devMoveEnabled} hmd mounted {XR.HMDMounted} headset put on {Headset.HasBeenPutOn}");
        }
    }
}
