using System;
using System.Collections.Generic;
using HarmonyLib;
using Il2Cpp;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;

[assembly: MelonInfo(typeof(SuperFlat.mainclass), "SuperFlat", "1.0.0", "SuperFlat developers")]

namespace SuperFlat
{
    public class mainclass : MelonMod
    {
        private static float heighttt = 1.7f;

        private static float nexttimeidk;

        private static float yawww;

        private static float pitchhh;

        private static bool gotyawww;

        private static float punchleftat = -10f;

        private static float punchrightat = -10f;

        private static Quaternion lastheadrott = Quaternion.identity;

        private static string lastscenee = "";

        private static float throwleftat = -10f;

        private static float throwrightat = -10f;

        private static readonly float throwwindupp = 0.12f;

        private static readonly float throwreleaseat = 0.24f;

        private static readonly float throwvelendd = 0.32f;

        private static readonly float throwtotall = 0.5f;

        private static bool[] throwheldd = new bool[2];

        private static int[] throwupframee = new int[2] { -10, -10 };

        private static bool[] gripholdd = new bool[2];

        private static int[] griponframee = new int[2] { -10, -10 };

        private static int[] gripoffframee = new int[2] { -10, -10 };

        private static bool wasfocusedd = true;

        private static float handdistt = 0.45f;

        private static float launchseenatidk;

        private static int stagee;

        private static readonly Dictionary<string, ButtonControl> bindcachee = new Dictionary<string, ButtonControl>();

        private static float sceneseenatt;

        private static bool fixeddd;

        private static MelonPreferences_Category catt;

        private static MelonPreferences_Entry<string> daconfiforwardd;

        private static MelonPreferences_Entry<string> daconfibackk;

        private static MelonPreferences_Entry<string> daconfileftt;

        private static MelonPreferences_Entry<string> daconfirightt;

        private static MelonPreferences_Entry<string> daconficrouchh;

        private static MelonPreferences_Entry<string> daconfilocktogglee;

        private static MelonPreferences_Entry<bool> daconfilockstartt;

        private static bool mouselockedd;

        private static int relockk;

        private static MelonPreferences_Entry<string> daconfitriggerr;

        private static MelonPreferences_Entry<string> daconfitriggerleftt;

        private static MelonPreferences_Entry<string> daconfigripleftt;

        private static MelonPreferences_Entry<string> daconfigriprightt;

        private static MelonPreferences_Entry<string> daconfipunchleftt;

        private static MelonPreferences_Entry<string> daconfipunchrightt;

        private static MelonPreferences_Entry<string> daconfithrowleftt;

        private static MelonPreferences_Entry<string> daconfithrowrightt;

        private static MelonPreferences_Entry<string> daconfiputonn;

        private static float putonuntill;

        private static MelonPreferences_Entry<float> daconfispeedd;

        private static MelonPreferences_Entry<float> daconfisensss;

        private static MelonPreferences_Entry<float> daconfithrowspeedd;

        private static MelonPreferences_Entry<float> daconfihandstartt;

        private static MelonPreferences_Entry<float> daconfihandstepp;

        private static MelonPreferences_Entry<float> daconfihandminn;

        private static MelonPreferences_Entry<float> daconfihandmaxx;

        public override void OnInitializeMelon()
        {
            // Every entry is created with a default and the file is saved at once, so a missing
            // settings file gets written with all keys for the user to edit.
            catt = MelonPreferences.CreateCategory("SuperFlat");
            daconfiforwardd = catt.CreateEntry<string>("go_forward", "W", null, "key to move forward");
            daconfibackk = catt.CreateEntry<string>("go_back", "S", null, null);
            daconfileftt = catt.CreateEntry<string>("go_left", "A", null, null);
            daconfirightt = catt.CreateEntry<string>("go_right", "D", null, null);
            daconfispeedd = catt.CreateEntry<float>("go_speed", 2.5f, null, null);
            daconficrouchh = catt.CreateEntry<string>("crouch", "LeftCtrl", null, "key to crouch");
            daconfilocktogglee = catt.CreateEntry<string>("mouse_lock_toggle", "LeftShift", null, "mouse lock keybind. when on, the mouse is locked and when off you use right click to rotate.");
            daconfilockstartt = catt.CreateEntry<bool>("is_mouse_lock", true, null, "mouse is locked on start");
            daconfitriggerr = catt.CreateEntry<string>("theright_trigger", "Mouse1", null, "shoot or use whatever is in your right hand, punches if your right hand is empty and mouse is locked");
            daconfitriggerleftt = catt.CreateEntry<string>("theleft_trigger", "Mouse0", null, "shoot or use whatever is in your left hand, punches if your left hand is empty and mouse is locked");
            daconfigripleftt = catt.CreateEntry<string>("hold_left", "Q", null, "press once to pick up the item in your left hand, press again to let go");
            daconfigriprightt = catt.CreateEntry<string>("hold_right", "E", null, "press once to pick up the item in your right hand, press again to let go");
            daconfipunchleftt = catt.CreateEntry<string>("punch_left", "Z", null, "keybind to punch in left hand");
            daconfipunchrightt = catt.CreateEntry<string>("punch_right", "X", null, "keybind to punch in right hand");
            daconfithrowleftt = catt.CreateEntry<string>("throw_left", "C", null, "while holding something in left hand press this to throw it");
            daconfithrowrightt = catt.CreateEntry<string>("throw_right", "V", null, "while holding something in right hand press this to throw it");
            daconfiputonn = catt.CreateEntry<string>("put_on_headset", "H", null, "intro room helper: lets go of the headset and holds it on your head for a moment so the game counts it as put on");
            daconfisensss = catt.CreateEntry<float>("sensetitivy_look", 0.1f, null, null);
            daconfithrowspeedd = catt.CreateEntry<float>("how_strong_throw", 6f, null, "how fast thrown objects go in meters a second");
            daconfihandstartt = catt.CreateEntry<float>("where_hands_start", 0.45f, null, "how far in front of you your hands start, scroll wheel changes it while the mouse is locked");
            daconfihandstepp = catt.CreateEntry<float>("hands_per_scrolll", 0.05f, null, "how much your hands move when you scroll");
            daconfihandminn = catt.CreateEntry<float>("hands_closest", 0.01f, null, "the minimum distance your hands can be");
            daconfihandmaxx = catt.CreateEntry<float>("hands_farthest", 1.2f, null, "the maximu distance your hands can be");
            // The hand distance and lock state are read only once here; editing them later in the
            // file does not reset the live values, which scrolling and the toggle key change.
            handdistt = daconfihandstartt.Value;
            mouselockedd = daconfilockstartt.Value;
            catt.SaveToFile(false);
        }

        /// <summary>
        /// Cached controls are keyed by the key name, so they are dropped after a reload in case
        /// bindings were edited.
        /// </summary>
        public override void OnPreferencesLoaded()
        {
            bindcachee.Clear();
        }

        /// <summary>
        /// Turns a setting such as "Mouse1" or "LeftCtrl" into a control. A name that fails to
        /// resolve is cached as null too, so it is not parsed again every frame. Only Mouse0 to
        /// Mouse4 map to buttons, and any other "Mouse" name gives null.
        /// </summary>
        private static ButtonControl getbindd(string namee)
        {
            if (string.IsNullOrEmpty(namee))
            {
                return null;
            }
            if (bindcachee.TryGetValue(namee, out var ctrl))
            {
                return ctrl;
            }
            ButtonControl ctrl2 = null;
            try
            {
                Mouse current;
                if (namee.StartsWith("Mouse"))
                {
                    current = Mouse.current;
                    // A missing device returns before the cache write, so the lookup is tried
                    // again once the device exists.
                    if (current == null)
                    {
                        return null;
                    }
                    switch (namee)
                    {
                        case "Mouse0":
                            ctrl2 = current.leftButton;
                            break;
                        case "Mouse1":
                            ctrl2 = current.rightButton;
                            break;
                        case "Mouse2":
                            ctrl2 = current.middleButton;
                            break;
                        case "Mouse3":
                            ctrl2 = current.backButton;
                            break;
                        case "Mouse4":
                            ctrl2 = current.forwardButton;
                            break;
                    }
                }
                else
                {
                    Keyboard current2 = Keyboard.current;
                    if (current2 == null)
                    {
                        return null;
                    }
                    // Key names are parsed without regard to case, so "leftctrl" works. "None" and
                    // Key.None mean unbound.
                    if (namee != "None" && Enum.TryParse<Key>(namee, ignoreCase: true, out var result) && result != Key.None)
                    {
                        ctrl2 = current2[result];
                    }
                }
            }
            catch (Exception)
            {
            }
            // The result is stored even when it is null, including after an exception.
            bindcachee[namee] = ctrl2;
            return ctrl2;
        }

        private static bool heldd(MelonPreferences_Entry<string> entryy)
        {
            ButtonControl buttonControl = getbindd(entryy.Value);
            if (buttonControl != null)
            {
                return buttonControl.isPressed;
            }
            return false;
        }

        private static bool downn(MelonPreferences_Entry<string> entryy)
        {
            ButtonControl buttonControl = getbindd(entryy.Value);
            if (buttonControl != null)
            {
                return buttonControl.wasPressedThisFrame;
            }
            return false;
        }

        private static bool upp(MelonPreferences_Entry<string> entryy)
        {
            ButtonControl buttonControl = getbindd(entryy.Value);
            if (buttonControl != null)
            {
                return buttonControl.wasReleasedThisFrame;
            }
            return false;
        }

        /// <summary>
        /// Modes: 0 means held, 1 means pressed this frame, and anything else means released this
        /// frame. fakepress and gripsidee use the same codes.
        /// </summary>
        private static bool bindmodee(MelonPreferences_Entry<string> entryy, int modee)
        {
            return modee switch
            {
                1 => downn(entryy),
                0 => heldd(entryy),
                _ => upp(entryy),
            };
        }

        /// <summary>
        /// The hands are placed again after every other Update has run, so the flat-mode pose wins
        /// over anything that moved the controllers in between.
        /// </summary>
        public override void OnLateUpdate()
        {
            handsinfront();
        }

        /// <summary>
        /// Order matters: mouse lock and look run before movement and punches, and grip runs before
        /// throw, so that throwtickk can clear a grip set in the same frame. Hands are placed last.
        /// </summary>
        public override void OnUpdate()
        {
            if (downn(daconfiputonn))
            {
                startputonn();
            }
            tickputonn();
            fixthescreenthatloads();
            thisgameshowisrigged();
            makeheadsetfakee();
            mouselocktickk();
            scrollhandss();
            itstimeforwasd();
            punchkeysss();
            gripticc();
            throwtickk();
            handsinfront();
        }

        /// <summary>
        /// Pushes the launch screen on if it stalls. At 6 seconds it starts or completes the load,
        /// and at 8 seconds it lets the scene activate. Each stage runs once per appearance of
        /// VRLaunch.
        /// </summary>
        private static void fixthescreenthatloads()
        {
            VRLaunch current = VRLaunch._i;
            if (current == null)
            {
                // Leaving the launch screen resets the timer and stage, so a later VRLaunch starts
                // over.
                launchseenatidk = 0f;
                stagee = 0;
                return;
            }
            // Zero marks the time as not yet taken.
            if (launchseenatidk == 0f)
            {
                launchseenatidk = Time.unscaledTime;
            }
            float num = Time.unscaledTime - launchseenatidk;
            if (num > 6f && stagee == 0)
            {
                stagee = 1;
                try
                {
                    if (current.asyncLoad == null)
                    {
                        VRLaunch.LoadSavedLevel();
                    }
                    current.OnLoadCompleted();
                }
                catch (Exception)
                {
                }
            }
            if (num > 8f && stagee == 1)
            {
                stagee = 2;
                try
                {
                    if (current.asyncLoad != null)
                    {
                        current.asyncLoad.AllowSceneActivation();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs only without an XR input subsystem and outside the launch scene. It recentres the
        /// rig once per scene, 2 seconds after the scene changes, and keeps the fake head at
        /// standing or crouch height.
        /// </summary>
        private static void thisgameshowisrigged()
        {
            string name = SceneManager.GetActiveScene().name;
            if (name != lastscenee)
            {
                lastscenee = name;
                sceneseenatt = Time.unscaledTime;
                // A new scene name arms the one-time recentre again.
                fixeddd = false;
            }
            if (UnityXRManager.CurrentInputSubsystem != null || name == "VRLaunch")
            {
                return;
            }
            CameraRig instance = MonoBehaviourSingleton<CameraRig>.Instance;
            if (instance == null)
            {
                return;
            }
            if (!fixeddd && Time.unscaledTime - sceneseenatt > 2f)
            {
                fixeddd = true;
                // Look yaw is taken again from the recentred heading, or the next look would undo it.
                gotyawww = false;
                try
                {
                    instance.AutoPosition();
                    instance.AutoRotate();
                }
                catch (Exception)
                {
                }
            }
            if (!(instance.UnityXRHmdTransform == null))
            {
                // Height eases at 4 m/s, so moving from 1.7 to 0.8 takes about 0.23 s instead of
                // snapping.
                float num = (heldd(daconficrouchh) ? 0.8f : 1.7f);
                heighttt = Mathf.MoveTowards(heighttt, num, 4f * Time.unscaledDeltaTime);
                instance.UnityXRHmdTransform.localPosition = new Vector3(0f, heighttt, 0f);
            }
        }

        private static void puttt(Transform tt, Vector3 pos, Quaternion rot)
        {
            if (tt != null)
            {
                tt.position = pos;
                tt.rotation = rot;
            }
        }

        /// <summary>
        /// Forward reach of a punch, from 0 to 1, after a 0.1 s delay. It rises over 0.08 s and
        /// falls back over 0.2 s. For example, 0.14 s after the press gives 0.04/0.08 = 0.5, the
        /// peak of 1 comes at 0.18 s, and it is 0 again from 0.38 s.
        /// </summary>
        private static float punchamountt(float startt)
        {
            float num = Time.unscaledTime - startt - 0.1f;
            if (num < 0f || num > 0.28f)
            {
                return 0f;
            }
            if (!(num < 0.08f))
            {
                return 1f - (num - 0.08f) / 0.2f;
            }
            return num / 0.08f;
        }

        /// <summary>
        /// Without XR input, the toggle key flips the lock. After focus returns, the cursor stays
        /// free for two frames before the lock is applied again.
        /// </summary>
        private static void mouselocktickk()
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return;
            }
            if (downn(daconfilocktogglee))
            {
                mouselockedd = !mouselockedd;
            }
            if (!Application.isFocused)
            {
                wasfocusedd = false;
                return;
            }
            if (!wasfocusedd)
            {
                wasfocusedd = true;
                relockk = 2;
                // Controls are looked up afresh after focus returns.
                bindcachee.Clear();
            }
            if (relockk > 0)
            {
                relockk--;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else
            {
                Cursor.lockState = (mouselockedd ? CursorLockMode.Locked : CursorLockMode.None);
                Cursor.visible = !mouselockedd;
            }
        }

        /// <summary>
        /// Each scroll notch moves the hands by one step, whatever the wheel magnitude, clamped
        /// between the closest and farthest settings.
        /// </summary>
        private static void scrollhandss()
        {
            if (!(UnityXRManager.CurrentInputSubsystem != null) && mouselockedd && Application.isFocused)
            {
                Mouse current = Mouse.current;
                if (!(current == null))
                {
                    float y = current.scroll.ReadValue().y;
                    if (y != 0f)
                    {
                        handdistt = Mathf.Clamp(handdistt + Mathf.Sign(y) * daconfihandstepp.Value, daconfihandminn.Value, daconfihandmaxx.Value);
                    }
                }
            }
        }

        private static void punchkeysss()
        {
            if (downn(daconfipunchleftt))
            {
                punchleftat = Time.unscaledTime;
            }
            if (downn(daconfipunchrightt))
            {
                punchrightat = Time.unscaledTime;
            }
            // Mouse triggers only punch while the mouse is locked, and only with an empty hand.
            // When both triggers share one key, that key punches with the right hand only, and
            // only while neither hand holds anything.
            if (mouselockedd)
            {
                if (daconfitriggerr.Value == daconfitriggerleftt.Value)
                {
                    if (downn(daconfitriggerr) && !gripholdd[0] && !gripholdd[1])
                    {
                        punchrightat = Time.unscaledTime;
                    }
                }
                else
                {
                    if (downn(daconfitriggerleftt) && !gripholdd[0])
                    {
                        punchleftat = Time.unscaledTime;
                    }
                    if (downn(daconfitriggerr) && !gripholdd[1])
                    {
                        punchrightat = Time.unscaledTime;
                    }
                }
            }
            // A new throw cannot start until the previous one on that hand has finished its 0.5 s.
            if (downn(daconfithrowleftt) && Time.unscaledTime - throwleftat > throwtotall)
            {
                throwleftat = Time.unscaledTime;
            }
            if (downn(daconfithrowrightt) && Time.unscaledTime - throwrightat > throwtotall)
            {
                throwrightat = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Grip keys toggle hold. The toggle is ignored during a throw, so a throw cannot be
        /// interrupted. The frame number is recorded for the one-frame pressed and released
        /// reports.
        /// </summary>
        private static void gripticc()
        {
            for (int i = 0; i < 2; i++)
            {
                float num = Time.unscaledTime - ((i == 0) ? throwleftat : throwrightat);
                if ((num < 0f || num >= throwtotall) && downn((i == 0) ? daconfigripleftt : daconfigriprightt))
                {
                    gripholdd[i] = !gripholdd[i];
                    if (gripholdd[i])
                    {
                        griponframee[i] = Time.frameCount;
                    }
                    else
                    {
                        gripoffframee[i] = Time.frameCount;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the grip held during the first 0.24 s of a throw. On the first frame past that
        /// point it drops the grip and records the release frame, and gripsidee reports that as the
        /// release.
        /// </summary>
        private static void throwtickk()
        {
            for (int i = 0; i < 2; i++)
            {
                float num = Time.unscaledTime - ((i == 0) ? throwleftat : throwrightat);
                bool flag = num >= 0f && num < throwtotall;
                bool flag2 = flag && num < throwreleaseat;
                if (throwheldd[i] && !flag2 && flag)
                {
                    throwupframee[i] = Time.frameCount;
                    gripholdd[i] = false;
                }
                throwheldd[i] = flag2;
            }
        }

        /// <summary>
        /// Hand path relative to the head during a throw. It pulls up and back until 0.12 s, swings
        /// forward to (0, 0.1, 0.55) by 0.3 s, then returns to rest at 0.5 s.
        /// </summary>
        private static Vector3 throwoffsett(float startt)
        {
            float num = Time.unscaledTime - startt;
            if (num < 0f || num >= throwtotall)
            {
                return Vector3.zero;
            }
            Vector3 b = new Vector3(0f, 0.25f, -0.25f);
            Vector3 b2 = new Vector3(0f, 0.1f, 0.55f);
            if (num < throwwindupp)
            {
                return Vector3.Lerp(Vector3.zero, b, num / throwwindupp);
            }
            if (num < 0.3f)
            {
                return Vector3.Lerp(b, b2, (num - throwwindupp) / (0.3f - throwwindupp));
            }
            return Vector3.Lerp(b2, Vector3.zero, (num - 0.3f) / (throwtotall - 0.3f));
        }

        /// <summary>
        /// Throw speed is reported only from 0.12 s to 0.32 s. This window spans the 0.24 s
        /// release, so the game sees motion when the object is let go. The direction is the look
        /// direction tilted upward by 0.35 before normalising.
        /// </summary>
        private static Vector3 throwvelocityy(float startt)
        {
            float num = Time.unscaledTime - startt;
            if (num < throwwindupp || num > throwvelendd)
            {
                return Vector3.zero;
            }
            return ((lastheadrott * Vector3.forward + Vector3.up * 0.35f).normalized) * daconfithrowspeedd.Value;
        }

        /// <summary>
        /// Grip state as the game sees it. A throw overrides the toggle: the hand is held until
        /// release, then the release is reported for up to one frame after the release frame.
        /// </summary>
        private static bool gripsidee(int ii, int modee)
        {
            float num = Time.unscaledTime - ((ii == 0) ? throwleftat : throwrightat);
            bool flag = num >= 0f && num < throwtotall;
            if (modee == 2 && Time.frameCount - throwupframee[ii] <= 1)
            {
                return true;
            }
            if (flag)
            {
                return modee == 0 && num < throwreleaseat;
            }
            return modee switch
            {
                0 => gripholdd[ii],
                1 => Time.frameCount - griponframee[ii] <= 1,
                _ => Time.frameCount - gripoffframee[ii] <= 1,
            };
        }

        private static Collider findcolll(string namee, Vector3 centerr)
        {
            // Searches every layer, triggers included, within 6 m, and returns the first collider
            // with that exact object name.
            foreach (Collider collider in UnityEngine.Physics.OverlapSphere(centerr, 6f, -1, QueryTriggerInteraction.Collide))
            {
                if (collider.gameObject.name == namee)
                {
                    return collider;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops anything held, then for 1.5 s tickputonn keeps pulling the headset object onto the
        /// head.
        /// </summary>
        private static void startputonn()
        {
            for (int i = 0; i < 2; i++)
            {
                if (gripholdd[i])
                {
                    gripholdd[i] = false;
                    gripoffframee[i] = Time.frameCount;
                }
            }
            putonuntill = Time.unscaledTime + 1.5f;
            MelonLogger.Msg("put_on_headset: releasing and holding the headset on your head");
        }

        private static void tickputonn()
        {
            if (Time.unscaledTime >= putonuntill)
            {
                return;
            }
            CameraRig instance = MonoBehaviourSingleton<CameraRig>.Instance;
            if (instance == null)
            {
                return;
            }
            Transform transform = ((instance.UnityXRHmdTransform != null) ? instance.UnityXRHmdTransform : instance.transform);
            Collider collider = findcolll("VRHeadset", transform.position);
            if (collider == null)
            {
                return;
            }
            VRHeadset componentt = collider.GetComponent<VRHeadset>();
            if (componentt != null && componentt.HasBeenPutOn)
            {
                putonuntill = 0f;
                MelonLogger.Msg("put_on_headset: headset is on");
                return;
            }
            Rigidbody attachedRigidbody = collider.attachedRigidbody;
            Transform transform2 = ((attachedRigidbody != null) ? attachedRigidbody.transform : collider.transform);
            // Moves the body, not the collider, so that the collider bounds centre lands on the
            // head position.
            transform2.position += transform.position - collider.bounds.center;
            // Velocity is cleared only on a non-kinematic body, so gravity does not pull it away
            // between frames.
            if (attachedRigidbody != null && !attachedRigidbody.isKinematic)
            {
                attachedRigidbody.velocity = Vector3.zero;
                attachedRigidbody.angularVelocity = Vector3.zero;
            }
            // Pushes the moved transform to physics at once, so overlap checks in the same frame
            // see the new position.
            UnityEngine.Physics.SyncTransforms();
        }

        /// <summary>
        /// Places both controllers in front of the fake head, using the rig yaw and the mouse
        /// pitch, and marks every hand as tracked.
        /// </summary>
        private static void handsinfront()
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return;
            }
            CameraRig instance = MonoBehaviourSingleton<CameraRig>.Instance;
            if (instance == null)
            {
                return;
            }
            Vector3 vector = ((instance.UnityXRHmdTransform != null) ? instance.UnityXRHmdTransform.position : instance.transform.position + Vector3.up * heighttt);
            Quaternion quaternion = Quaternion.Euler(0f, instance.transform.eulerAngles.y, 0f) * Quaternion.Euler(pitchhh, 0f, 0f);
            lastheadrott = quaternion;
            if (instance.UnityXRHmdTransform != null)
            {
                instance.UnityXRHmdTransform.localRotation = Quaternion.Euler(pitchhh, 0f, 0f);
            }
            // Side and drop offsets shrink as the hands come closer. At the starting distance the
            // hands sit 0.2 m to each side and 0.25 m low. At the closest setting both offsets are
            // 0, so the hands meet in front of the eyes.
            float num = Mathf.Clamp01(Mathf.InverseLerp(daconfihandminn.Value, daconfihandstartt.Value, handdistt));
            float num2 = 0.2f * num;
            float num3 = -0.25f * num;
            // A punch adds up to 1 m forward. The throw offset is added in head space, so it
            // follows the look direction.
            Vector3 vector2 = vector + quaternion * (new Vector3(num2, num3, handdistt + 1f * punchamountt(punchrightat)) + throwoffsett(throwrightat));
            Vector3 vector3 = vector + quaternion * (new Vector3(0f - num2, num3, handdistt + 1f * punchamountt(punchleftat)) + throwoffsett(throwleftat));
            puttt(instance.UnityXRRightControllerTransform, vector2, quaternion);
            puttt(instance.UnityXRLeftControllerTransform, vector3, quaternion);
            for (int i = 0; i < VRHandController.all.Count; i++)
            {
                VRHandController vRHandController = VRHandController.all[i];
                if (vRHandController != null && vRHandController.CurrentController != null)
                {
                    vRHandController.CurrentController.isTracked = true;
                }
            }
        }

        /// <summary>
        /// Controller velocity as reported to the game. A throw on either side comes first, and the
        /// right side is checked before the left. Otherwise a punch gives 12.5 m/s outward, then -5
        /// m/s on the way back. This matches punchamountt: 12.5 × 0.08 = 1 m out and 5 × 0.2 = 1 m
        /// back.
        /// </summary>
        public static Vector3 fakevelocity(VRInputManager.Controller controller, bool localll)
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return Vector3.zero;
            }
            bool flag = controller == VRInputManager.Controller.Right || controller == VRInputManager.Controller.Both;
            bool flag2 = controller == VRInputManager.Controller.Left || controller == VRInputManager.Controller.Both;
            Vector3 vector = Vector3.zero;
            if (flag)
            {
                vector = throwvelocityy(throwrightat);
            }
            // A bitwise & on bools evaluates both sides, with the same result as &&.
            if (vector == Vector3.zero & flag2)
            {
                vector = throwvelocityy(throwleftat);
            }
            if (vector == Vector3.zero)
            {
                // The -10 start puts the punch window far in the past, so a hand with no recent
                // punch returns zero.
                float num = -10f;
                if (flag && Time.unscaledTime - punchrightat < 0.38f)
                {
                    num = punchrightat;
                }
                else if (flag2 && Time.unscaledTime - punchleftat < 0.38f)
                {
                    num = punchleftat;
                }
                float num2 = Time.unscaledTime - num - 0.1f;
                if (num2 < 0f || num2 > 0.28f)
                {
                    return Vector3.zero;
                }
                vector = lastheadrott * Vector3.forward * ((num2 < 0.08f) ? 12.5f : (-5f));
            }
            // Converts the velocity into rig space for callers that want local values.
            if (localll)
            {
                CameraRig instance = MonoBehaviourSingleton<CameraRig>.Instance;
                if (instance != null)
                {
                    vector = instance.transform.InverseTransformDirection(vector);
                }
            }
            return vector;
        }

        /// <summary>
        /// Answers the game's press query from the keyboard and mouse. It returns false until both
        /// devices exist and the hands are prepared.
        /// </summary>
        public static bool fakepress(VRInputManager.Controller controller, VRInputManager.Axis axis, int modee)
        {
            if (Mouse.current == null || Keyboard.current == null)
            {
                return false;
            }
            VRInputManager instance = VRInputManager.Instance;
            if (instance == null || !instance.HandsPrepared || VRHandController.all.Count == 0)
            {
                return false;
            }
            bool flag = controller == VRInputManager.Controller.Right || controller == VRInputManager.Controller.Both;
            bool flag2 = controller == VRInputManager.Controller.Left || controller == VRInputManager.Controller.Both;
            bool flag3 = false;
            if (axis == VRInputManager.Axis.Trigger)
            {
                // With a shared trigger key, the right trigger fires unless only the left hand
                // holds something, and the left fires only while the left hand holds something.
                bool num = daconfitriggerr.Value == daconfitriggerleftt.Value;
                if (flag && (!num || gripholdd[1] || !gripholdd[0]))
                {
                    flag3 |= bindmodee(daconfitriggerr, modee);
                }
                if (flag2 && (!num || gripholdd[0]))
                {
                    flag3 |= bindmodee(daconfitriggerleftt, modee);
                }
            }
            if (axis == VRInputManager.Axis.Grip)
            {
                if (flag)
                {
                    flag3 |= gripsidee(1, modee);
                }
                if (flag2)
                {
                    flag3 |= gripsidee(0, modee);
                }
            }
            // Grip reads as held for 0.6 s after a punch, which covers the full 0.38 s punch
            // motion.
            if (axis == VRInputManager.Axis.Grip && modee == 0)
            {
                if (flag && Time.unscaledTime - punchrightat < 0.6f)
                {
                    flag3 = true;
                }
                if (flag2 && Time.unscaledTime - punchleftat < 0.6f)
                {
                    flag3 = true;
                }
            }
            return flag3;
        }

        /// <summary>
        /// Runs at most once a second. It enables dev movement and raises the mounted event, so the
        /// game acts as if a headset is worn.
        /// </summary>
        private static void makeheadsetfakee()
        {
            if (!(Time.unscaledTime < nexttimeidk))
            {
                nexttimeidk = Time.unscaledTime + 1f;
                if (UnityXRManager.CurrentInputSubsystem != null)
                {
                    return;
                }
                CameraRig._devMoveEnabled = true;
                UnityXRManager instance = UnityXRManager.Instance;
                if (instance != null && instance.m_HMDMountedStateChanged != null)
                {
                    instance.m_HMDMountedStateChanged.Invoke(true);
                }
            }
        }

        /// <summary>
        /// Mouse look turns only the rig yaw. Pitch is applied to the head and clamped to ±89°, so
        /// the view never flips. Turning is skipped while the cursor is being relocked.
        /// </summary>
        private static void itstimeforwasd()
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return;
            }
            CameraRig instance = MonoBehaviourSingleton<CameraRig>.Instance;
            if (instance == null)
            {
                return;
            }
            Transform transform = instance.transform;
            Mouse current = Mouse.current;
            // Yaw starts from the rig's current heading the first time, so the view does not snap
            // to zero.
            if (!gotyawww)
            {
                gotyawww = true;
                yawww = transform.eulerAngles.y;
            }
            if (current != null && mouselockedd && relockk == 0 && Application.isFocused)
            {
                Vector2 vector = current.delta.ReadValue();
                yawww += vector.x * daconfisensss.Value;
                pitchhh = Mathf.Clamp(pitchhh - vector.y * daconfisensss.Value, -89f, 89f);
                transform.rotation = Quaternion.Euler(0f, yawww, 0f);
            }
            if (instance.Head != null)
            {
                instance.Head.localRotation = Quaternion.Euler(pitchhh, 0f, 0f);
            }
            Vector3 zero = Vector3.zero;
            if (heldd(daconfiforwardd))
            {
                zero += transform.forward;
            }
            if (heldd(daconfibackk))
            {
                zero -= transform.forward;
            }
            if (heldd(daconfirightt))
            {
                zero += transform.right;
            }
            if (heldd(daconfileftt))
            {
                zero -= transform.right;
            }
            // Movement is flattened and normalised, so diagonals are not faster and looking is not
            // needed to walk level. Unscaled time keeps speed independent of time scale.
            zero.y = 0f;
            if (zero != Vector3.zero)
            {
                transform.position += zero.normalized * daconfispeedd.Value * Time.unscaledDeltaTime;
            }
        }
    }
}
