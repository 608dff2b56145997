/*
 * Lets the VR game be played with keyboard and mouse while no XR input subsystem is active.
 * OnUpdate runs one fixed chain each frame: key edges store start times for punches and throws and
 * toggle grips, lookandwalk turns and moves the rig, and handsinfront (run again in OnLateUpdate)
 * places both controller transforms in front of the head from that shared static state. The public
 * fakepress and fakevelocity read the same state to answer button and velocity queries. Keybinds
 * are preference strings resolved through bindcache. Other steps push past the launch screen,
 * recentre the rig after a scene change and keep raising the headset-mounted event.
 */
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
        /// <summary>
        /// Current local height of the HMD transform in metres. rigtick eases it toward 1.7
        /// standing or 0.8 crouching, and handsinfront adds it to the rig position when no HMD
        /// transform exists.
        /// </summary>
        private static float headheight = 1.7f;

        /// <summary>
        /// Unscaled time of the next fakeheadset pass. Starting at 0 makes the first pass run on
        /// the first update.
        /// </summary>
        private static float nextfakeheadsetat;

        /// <summary>
        /// Absolute look yaw in degrees written to the rig rotation. It is read afresh from the rig
        /// whenever gotyaw is false.
        /// </summary>
        private static float yaw;

        /// <summary>
        /// Look pitch in degrees, kept within -89 to 89 by lookandwalk and applied as the local
        /// rotation of the head and HMD transforms.
        /// </summary>
        private static float pitch;

        private static bool gotyaw;

        /// <summary>
        /// Unscaled start time of the latest left punch. The -10 start puts it far in the past: at
        /// time 0, punchamount sees 0 + 10 - 0.1 = 9.9 s, beyond its 0.28 s window, so no punch
        /// plays at startup. The right punch and both throw times use the same value.
        /// </summary>
        private static float punchleftat = -10f;

        private static float punchrightat = -10f;

        /// <summary>
        /// Head rotation from the latest handsinfront, which throw and punch velocities use as
        /// their forward direction.
        /// </summary>
        private static Quaternion lastheadrot = Quaternion.identity;

        /// <summary>
        /// Name of the active scene last seen by rigtick. A different name restarts the two-second
        /// recentre wait.
        /// </summary>
        private static string lastscene = "";

        private static float throwleftat = -10f;

        private static float throwrightat = -10f;

        /// <summary>
        /// Throw timeline in seconds after the throw key: wind up until 0.12, grip held until 0.24,
        /// velocity reported until 0.32, whole throw over at 0.5.
        /// </summary>
        private static readonly float throwwindup = 0.12f;

        private static readonly float throwreleaseat = 0.24f;

        private static readonly float throwvelend = 0.32f;

        private static readonly float throwtotal = 0.5f;

        /// <summary>
        /// Per hand, index 0 left and 1 right as in every two-element array here, whether the last
        /// throwtick was still in the grip-held phase.
        /// </summary>
        private static bool[] throwheld = new bool[2];

        /// <summary>
        /// Frame of each hand's throw release. The -10 start keeps Time.frameCount minus it above
        /// 1, so no release is reported before a throw.
        /// </summary>
        private static int[] throwupframe = new int[2] { -10, -10 };

        private static bool[] griphold = new bool[2];

        /// <summary>
        /// Frames of the latest grip toggle on and off. gripstate reports a press or release for
        /// that frame and the next.
        /// </summary>
        private static int[] griponframe = new int[2] { -10, -10 };

        private static int[] gripoffframe = new int[2] { -10, -10 };

        /// <summary>
        /// Application focus on the previous mouselocktick, used to spot the frame focus returns.
        /// </summary>
        private static bool wasfocused = true;

        /// <summary>
        /// Distance in metres from the head to the hands along the look direction. scrollhands
        /// changes it and clamps it to the min and max preferences.
        /// </summary>
        private static float handdist = 0.45f;

        /// <summary>
        /// Unscaled time the launch screen was first seen. It is 0 while none has been seen since
        /// the screen last went away.
        /// </summary>
        private static float launchseenat;

        /// <summary>
        /// 0 before the first launch step, 1 after the load step at 6 s, 2 after scene activation
        /// at 8 s.
        /// </summary>
        private static int launchstage;

        /// <summary>
        /// Bind names resolved to controls. Null results are stored too, so a name that matches no
        /// button is parsed only once until the cache is cleared.
        /// </summary>
        private static readonly Dictionary<string, ButtonControl> bindcache = new Dictionary<string, ButtonControl>();

        /// <summary>
        /// Unscaled time of the latest scene change, which starts the recentre delay.
        /// </summary>
        private static float sceneseenat;

        /// <summary>
        /// Set once the rig has been recentred in the current scene.
        /// </summary>
        private static bool recentred;

        private static MelonPreferences_Category category;

        private static MelonPreferences_Entry<string> forwardkey;

        private static MelonPreferences_Entry<string> backkey;

        private static MelonPreferences_Entry<string> leftkey;

        private static MelonPreferences_Entry<string> rightkey;

        private static MelonPreferences_Entry<string> crouchkey;

        private static MelonPreferences_Entry<string> locktogglekey;

        private static MelonPreferences_Entry<bool> lockonstart;

        /// <summary>
        /// Whether the cursor should be locked and mouse look active. The lock key toggles it.
        /// </summary>
        private static bool mouselocked;

        /// <summary>
        /// Frames left during which the cursor is forced free after focus returns. Mouse look waits
        /// until this reaches 0.
        /// </summary>
        private static int relockframes;

        private static MelonPreferences_Entry<string> righttriggerkey;

        private static MelonPreferences_Entry<string> lefttriggerkey;

        private static MelonPreferences_Entry<string> gripleftkey;

        private static MelonPreferences_Entry<string> griprightkey;

        private static MelonPreferences_Entry<string> punchleftkey;

        private static MelonPreferences_Entry<string> punchrightkey;

        private static MelonPreferences_Entry<string> throwleftkey;

        private static MelonPreferences_Entry<string> throwrightkey;

        private static MelonPreferences_Entry<string> putonkey;

        /// <summary>
        /// Unscaled time until which tickputon keeps moving the headset. It is set to 0 once the
        /// headset counts as on.
        /// </summary>
        private static float putonuntil;

        private static MelonPreferences_Entry<float> walkspeed;

        private static MelonPreferences_Entry<float> looksensitivity;

        private static MelonPreferences_Entry<float> throwspeed;

        private static MelonPreferences_Entry<float> handstart;

        private static MelonPreferences_Entry<float> handstep;

        private static MelonPreferences_Entry<float> handmin;

        private static MelonPreferences_Entry<float> handmax;

        public override void OnInitializeMelon()
        {
            category = MelonPreferences.CreateCategory("SuperFlat");
            forwardkey = category.CreateEntry<string>("go_forward", "W", null, "key to move forward");
            backkey = category.CreateEntry<string>("go_back", "S", null, null);
            leftkey = category.CreateEntry<string>("go_left", "A", null, null);
            rightkey = category.CreateEntry<string>("go_right", "D", null, null);
            walkspeed = category.CreateEntry<float>("go_speed", 2.5f, null, null);
            crouchkey = category.CreateEntry<string>("crouch", "LeftCtrl", null, "key to crouch");
            locktogglekey = category.CreateEntry<string>("mouse_lock_toggle", "LeftShift", null, "mouse lock keybind. when on, the mouse is locked and when off you use right click to rotate.");
            lockonstart = category.CreateEntry<bool>("is_mouse_lock", true, null, "mouse is locked on start");
            righttriggerkey = category.CreateEntry<string>("theright_trigger", "Mouse1", null, "shoot or use whatever is in your right hand, punches if your right hand is empty and mouse is locked");
            lefttriggerkey = category.CreateEntry<string>("theleft_trigger", "Mouse0", null, "shoot or use whatever is in your left hand, punches if your left hand is empty and mouse is locked");
            gripleftkey = category.CreateEntry<string>("hold_left", "Q", null, "press once to pick up the item in your left hand, press again to let go");
            griprightkey = category.CreateEntry<string>("hold_right", "E", null, "press once to pick up the item in your right hand, press again to let go");
            punchleftkey = category.CreateEntry<string>("punch_left", "Z", null, "keybind to punch in left hand");
            punchrightkey = category.CreateEntry<string>("punch_right", "X", null, "keybind to punch in right hand");
            throwleftkey = category.CreateEntry<string>("throw_left", "C", null, "while holding something in left hand press this to throw it");
            throwrightkey = category.CreateEntry<string>("throw_right", "V", null, "while holding something in right hand press this to throw it");
            putonkey = category.CreateEntry<string>("put_on_headset", "H", null, "intro room helper: lets go of the headset and holds it on your head for a moment so the game counts it as put on");
            looksensitivity = category.CreateEntry<float>("sensetitivy_look", 0.1f, null, null);
            throwspeed = category.CreateEntry<float>("how_strong_throw", 6f, null, "how fast thrown objects go in meters a second");
            handstart = category.CreateEntry<float>("where_hands_start", 0.45f, null, "how far in front of you your hands start, scroll wheel changes it while the mouse is locked");
            handstep = category.CreateEntry<float>("hands_per_scrolll", 0.05f, null, "how much your hands move when you scroll");
            handmin = category.CreateEntry<float>("hands_closest", 0.01f, null, "the minimum distance your hands can be");
            handmax = category.CreateEntry<float>("hands_farthest", 1.2f, null, "the maximu distance your hands can be");
            // handdist starts from the preference on each launch. Scroll changes live only in
            // memory.
            handdist = handstart.Value;
            mouselocked = lockonstart.Value;
            category.SaveToFile(false);
        }

        public override void OnPreferencesLoaded()
        {
            // Drops resolved controls so edited key names are parsed again.
            bindcache.Clear();
        }

        /// <summary>
        /// Resolves a bind name to a button. Names starting with Mouse map Mouse0 to Mouse4 onto
        /// left, right, middle, back and forward, and any other Mouse name gives null. Other names
        /// are parsed as a Key enum name ignoring case, so "leftctrl" yields the LeftCtrl key,
        /// while "None" or an unknown name gives null. An empty name gives null without touching
        /// the cache.
        /// </summary>
        private static ButtonControl getbind(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (bindcache.TryGetValue(name, out var cached))
            {
                return cached;
            }
            ButtonControl control = null;
            try
            {
                if (name.StartsWith("Mouse"))
                {
                    Mouse mouse = Mouse.current;
                    // A missing device returns before caching, so the name is tried again on a
                    // later call.
                    if (mouse == null)
                    {
                        return null;
                    }
                    switch (name)
                    {
                        case "Mouse0":
                            control = mouse.leftButton;
                            break;
                        case "Mouse1":
                            control = mouse.rightButton;
                            break;
                        case "Mouse2":
                            control = mouse.middleButton;
                            break;
                        case "Mouse3":
                            control = mouse.backButton;
                            break;
                        case "Mouse4":
                            control = mouse.forwardButton;
                            break;
                    }
                }
                else
                {
                    Keyboard keyboard = Keyboard.current;
                    if (keyboard == null)
                    {
                        return null;
                    }
                    if (name != "None" && Enum.TryParse<Key>(name, ignoreCase: true, out var key) && key != Key.None)
                    {
                        control = keyboard[key];
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception leaves control null, and that null is cached like any other miss.
            bindcache[name] = control;
            return control;
        }

        /// <summary>
        /// held, down and up all read false for an unbound or unresolvable key, so a bad preference
        /// silently disables that action.
        /// </summary>
        private static bool held(MelonPreferences_Entry<string> entry)
        {
            ButtonControl buttonControl = getbind(entry.Value);
            if (buttonControl != null)
            {
                return buttonControl.isPressed;
            }
            return false;
        }

        private static bool down(MelonPreferences_Entry<string> entry)
        {
            ButtonControl buttonControl = getbind(entry.Value);
            if (buttonControl != null)
            {
                return buttonControl.wasPressedThisFrame;
            }
            return false;
        }

        private static bool up(MelonPreferences_Entry<string> entry)
        {
            ButtonControl buttonControl = getbind(entry.Value);
            if (buttonControl != null)
            {
                return buttonControl.wasReleasedThisFrame;
            }
            return false;
        }

        /// <summary>
        /// Modes: 0 means held, 1 means pressed this frame, and anything else means released this
        /// frame. fakepress and gripstate use the same codes.
        /// </summary>
        private static bool bindstate(MelonPreferences_Entry<string> entry, int mode)
        {
            return mode switch
            {
                1 => down(entry),
                0 => held(entry),
                _ => up(entry),
            };
        }

        public override void OnLateUpdate()
        {
            // Runs again after every Update of the frame, so controller transforms end the frame
            // at the computed hand positions even if they were moved during Update.
            handsinfront();
        }

        /// <summary>
        /// Order matters: mouse lock and look run before movement and punches, and grip runs before
        /// throw, so that throwtick can clear a grip set in the same frame. Hands are placed last.
        /// </summary>
        public override void OnUpdate()
        {
            // The put-on key is checked before tickputon, so the hold starts on the same frame as
            // the press.
            if (down(putonkey))
            {
                startputon();
            }
            tickputon();
            fixlaunchscreen();
            rigtick();
            fakeheadset();
            mouselocktick();
            scrollhands();
            lookandwalk();
            punchandthrowkeys();
            griptick();
            throwtick();
            handsinfront();
        }

        /// <summary>
        /// Runs once for each appearance of the launch screen instance. After 6 s unscaled it
        /// starts the saved level load if none is running and calls OnLoadCompleted, and after 8 s
        /// it lets the loaded scene activate. Exceptions are swallowed, but the stage still
        /// advances, so neither step repeats.
        /// </summary>
        private static void fixlaunchscreen()
        {
            VRLaunch launch = VRLaunch._i;
            if (launch == null)
            {
                // Clearing both lets the sequence run again the next time a launch screen appears.
                launchseenat = 0f;
                launchstage = 0;
                return;
            }
            if (launchseenat == 0f)
            {
                launchseenat = Time.unscaledTime;
            }
            float elapsed = Time.unscaledTime - launchseenat;
            if (elapsed > 6f && launchstage == 0)
            {
                launchstage = 1;
                try
                {
                    if (launch.asyncLoad == null)
                    {
                        VRLaunch.LoadSavedLevel();
                    }
                    launch.OnLoadCompleted();
                }
                catch (Exception)
                {
                }
            }
            if (elapsed > 8f && launchstage == 1)
            {
                launchstage = 2;
                try
                {
                    if (launch.asyncLoad != null)
                    {
                        launch.asyncLoad.AllowSceneActivation();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private static void rigtick()
        {
            // Scene tracking runs before the XR check so it stays current. The rest acts only
            // without an XR input subsystem and outside the VRLaunch scene.
            string name = SceneManager.GetActiveScene().name;
            if (name != lastscene)
            {
                lastscene = name;
                sceneseenat = Time.unscaledTime;
                recentred = false;
            }
            if (UnityXRManager.CurrentInputSubsystem != null || name == "VRLaunch")
            {
                return;
            }
            CameraRig rig = MonoBehaviourSingleton<CameraRig>.Instance;
            if (rig == null)
            {
                return;
            }
            // Two seconds after a scene change, the rig is auto positioned and rotated once. A
            // failure is swallowed and not retried in that scene.
            if (!recentred && Time.unscaledTime - sceneseenat > 2f)
            {
                recentred = true;
                // Look yaw is taken again from the recentred heading, or the next look would undo it.
                gotyaw = false;
                try
                {
                    rig.AutoPosition();
                    rig.AutoRotate();
                }
                catch (Exception)
                {
                }
            }
            if (rig.UnityXRHmdTransform != null)
            {
                // Crouch eases the head at 4 m/s, so going from 1.7 to 0.8 takes 0.9 / 4 = 0.225
                // s. The local x and z stay at 0.
                float target = (held(crouchkey) ? 0.8f : 1.7f);
                headheight = Mathf.MoveTowards(headheight, target, 4f * Time.unscaledDeltaTime);
                rig.UnityXRHmdTransform.localPosition = new Vector3(0f, headheight, 0f);
            }
        }

        /// <summary>
        /// Null transforms are skipped, so a missing controller transform does not stop the other
        /// hand being placed.
        /// </summary>
        private static void place(Transform target, Vector3 pos, Quaternion rot)
        {
            if (target != null)
            {
                target.position = pos;
                target.rotation = rot;
            }
        }

        /// <summary>
        /// Gives the forward punch reach in metres, from 0 to 1, for a punch started at start.
        /// There is a 0.1 s delay, 0.08 s out and 0.2 s back, and nothing outside 0.1 to 0.38 s.
        /// For example, 0.14 s after the key, elapsed is 0.04 and the result is 0.5. At 0.28 s,
        /// elapsed is 0.18 and the result is 1 - 0.1 / 0.2 = 0.5.
        /// </summary>
        private static float punchamount(float start)
        {
            float elapsed = Time.unscaledTime - start - 0.1f;
            if (elapsed < 0f || elapsed > 0.28f)
            {
                return 0f;
            }
            if (elapsed >= 0.08f)
            {
                return 1f - (elapsed - 0.08f) / 0.2f;
            }
            return elapsed / 0.08f;
        }

        /// <summary>
        /// The toggle is read even while unfocused. When focus returns, the cursor is left free for
        /// two frames and the bind cache is emptied before the lock state is applied again.
        /// </summary>
        private static void mouselocktick()
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return;
            }
            if (down(locktogglekey))
            {
                mouselocked = !mouselocked;
            }
            if (!Application.isFocused)
            {
                wasfocused = false;
                return;
            }
            if (!wasfocused)
            {
                wasfocused = true;
                relockframes = 2;
                bindcache.Clear();
            }
            // relockframes stays at 0 except during those two frames, so normally the cursor is
            // locked and hidden exactly when mouselocked is set.
            if (relockframes > 0)
            {
                relockframes--;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else
            {
                Cursor.lockState = (mouselocked ? CursorLockMode.Locked : CursorLockMode.None);
                Cursor.visible = !mouselocked;
            }
        }

        /// <summary>
        /// Each frame with any non-zero scroll moves the hands by one step in the scroll's sign,
        /// whatever its size. With defaults, 0.45 plus one notch up gives 0.5, and the result never
        /// leaves 0.01 to 1.2.
        /// </summary>
        private static void scrollhands()
        {
            if (UnityXRManager.CurrentInputSubsystem == null && mouselocked && Application.isFocused)
            {
                Mouse mouse = Mouse.current;
                if (mouse != null)
                {
                    float y = mouse.scroll.ReadValue().y;
                    if (y != 0f)
                    {
                        handdist = Mathf.Clamp(handdist + Mathf.Sign(y) * handstep.Value, handmin.Value, handmax.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Key edges only record start times here. handsinfront, fakevelocity and fakepress turn
        /// those times into motion, velocity and grip.
        /// </summary>
        private static void punchandthrowkeys()
        {
            if (down(punchleftkey))
            {
                punchleftat = Time.unscaledTime;
            }
            if (down(punchrightkey))
            {
                punchrightat = Time.unscaledTime;
            }
            // With the mouse locked, trigger keys double as punches for an empty hand. If both
            // triggers use one key, a press punches with the right hand only when neither hand
            // grips. This matches fakepress, which sends a shared trigger to the gripping hand.
            if (mouselocked)
            {
                if (righttriggerkey.Value == lefttriggerkey.Value)
                {
                    if (down(righttriggerkey) && !griphold[0] && !griphold[1])
                    {
                        punchrightat = Time.unscaledTime;
                    }
                }
                else
                {
                    if (down(lefttriggerkey) && !griphold[0])
                    {
                        punchleftat = Time.unscaledTime;
                    }
                    if (down(righttriggerkey) && !griphold[1])
                    {
                        punchrightat = Time.unscaledTime;
                    }
                }
            }
            // A new throw starts only after the previous one on that hand has run its full 0.5 s,
            // so repeated presses cannot restart it midway. No grip is needed to start one.
            if (down(throwleftkey) && Time.unscaledTime - throwleftat > throwtotal)
            {
                throwleftat = Time.unscaledTime;
            }
            if (down(throwrightkey) && Time.unscaledTime - throwrightat > throwtotal)
            {
                throwrightat = Time.unscaledTime;
            }
        }

        /// <summary>
        /// The grip key is ignored on a hand while its throw runs, so the throw alone decides when
        /// that grip is dropped.
        /// </summary>
        private static void griptick()
        {
            for (int i = 0; i < 2; i++)
            {
                float elapsed = Time.unscaledTime - ((i == 0) ? throwleftat : throwrightat);
                if ((elapsed < 0f || elapsed >= throwtotal) && down((i == 0) ? gripleftkey : griprightkey))
                {
                    griphold[i] = !griphold[i];
                    if (griphold[i])
                    {
                        griponframe[i] = Time.frameCount;
                    }
                    else
                    {
                        gripoffframe[i] = Time.frameCount;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the grip held during the first 0.24 s of a throw. On the first frame past that
        /// point it drops the grip and records the release frame, and gripstate reports that as the
        /// release.
        /// </summary>
        private static void throwtick()
        {
            for (int i = 0; i < 2; i++)
            {
                float elapsed = Time.unscaledTime - ((i == 0) ? throwleftat : throwrightat);
                bool throwing = elapsed >= 0f && elapsed < throwtotal;
                bool holding = throwing && elapsed < throwreleaseat;
                // True only on the first frame after holding ends while the throw still runs, so
                // each throw records one release, for example a frame at 0.23 s followed by one at
                // 0.25 s.
                if (throwheld[i] && !holding && throwing)
                {
                    throwupframe[i] = Time.frameCount;
                    griphold[i] = false;
                }
                throwheld[i] = holding;
            }
        }

        /// <summary>
        /// Gives the head-space hand offset during a throw, with z forward and y up. The hand goes
        /// back and up to (0, 0.25, -0.25) by 0.12 s, forward to (0, 0.1, 0.55) by 0.3 s, and back
        /// to zero at 0.5 s. At 0.21 s the swing fraction is 0.09 / 0.18 = 0.5, giving (0, 0.175,
        /// 0.15).
        /// </summary>
        private static Vector3 throwoffset(float start)
        {
            float elapsed = Time.unscaledTime - start;
            if (elapsed < 0f || elapsed >= throwtotal)
            {
                return Vector3.zero;
            }
            Vector3 windup = new Vector3(0f, 0.25f, -0.25f);
            Vector3 swing = new Vector3(0f, 0.1f, 0.55f);
            if (elapsed < throwwindup)
            {
                return Vector3.Lerp(Vector3.zero, windup, elapsed / throwwindup);
            }
            if (elapsed < 0.3f)
            {
                return Vector3.Lerp(windup, swing, (elapsed - throwwindup) / (0.3f - throwwindup));
            }
            return Vector3.Lerp(swing, Vector3.zero, (elapsed - 0.3f) / (throwtotal - 0.3f));
        }

        /// <summary>
        /// Reports throw velocity from 0.12 to 0.32 s and zero otherwise. The direction is head
        /// forward tilted up by 0.35 and normalised, times the throw speed. Looking level with the
        /// default 6 m/s, (0, 0.35, 1) normalises to about (0, 0.33, 0.94), giving about (0, 1.98,
        /// 5.66).
        /// </summary>
        private static Vector3 throwvelocity(float start)
        {
            float elapsed = Time.unscaledTime - start;
            if (elapsed < throwwindup || elapsed > throwvelend)
            {
                return Vector3.zero;
            }
            return ((lastheadrot * Vector3.forward + Vector3.up * 0.35f).normalized) * throwspeed.Value;
        }

        /// <summary>
        /// Gives grip as the game sees it, using the bindstate mode codes. A throw release counts
        /// as a release for that frame and the next. Apart from that, a running throw reads held
        /// until 0.24 s and reports no press or release. Otherwise the toggle gives held, and
        /// griponframe or gripoffframe give a press or release for two frames: a toggle on frame
        /// 100 reads pressed on frames 100 and 101.
        /// </summary>
        private static bool gripstate(int hand, int mode)
        {
            float elapsed = Time.unscaledTime - ((hand == 0) ? throwleftat : throwrightat);
            bool throwing = elapsed >= 0f && elapsed < throwtotal;
            if (mode == 2 && Time.frameCount - throwupframe[hand] <= 1)
            {
                return true;
            }
            if (throwing)
            {
                return mode == 0 && elapsed < throwreleaseat;
            }
            return mode switch
            {
                0 => griphold[hand],
                1 => Time.frameCount - griponframe[hand] <= 1,
                _ => Time.frameCount - gripoffframe[hand] <= 1,
            };
        }

        /// <summary>
        /// Returns the first collider from a 6 m overlap sphere on all layers, triggers included,
        /// whose GameObject has the given name, in the order OverlapSphere returns them. It returns
        /// null if none matches.
        /// </summary>
        private static Collider findcollider(string name, Vector3 center)
        {
            foreach (Collider collider in UnityEngine.Physics.OverlapSphere(center, 6f, -1, QueryTriggerInteraction.Collide))
            {
                if (collider.gameObject.name == name)
                {
                    return collider;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops anything held, then for 1.5 s tickputon keeps pulling the headset object onto the
        /// head.
        /// </summary>
        private static void startputon()
        {
            // Drops are recorded as off toggles, so gripstate reports a release for each hand that
            // was gripping.
            for (int i = 0; i < 2; i++)
            {
                if (griphold[i])
                {
                    griphold[i] = false;
                    gripoffframe[i] = Time.frameCount;
                }
            }
            putonuntil = Time.unscaledTime + 1.5f;
            MelonLogger.Msg("put_on_headset: releasing and holding the headset on your head");
        }

        /// <summary>
        /// While putonuntil is ahead, each frame moves the headset so its collider bounds centre
        /// sits on the head. A centre at head + (0.1, -0.2, 0) shifts the body by (-0.1, 0.2, 0).
        /// When there is a rigidbody, its transform is moved, so the whole body follows.
        /// </summary>
        private static void tickputon()
        {
            if (Time.unscaledTime >= putonuntil)
            {
                return;
            }
            CameraRig rig = MonoBehaviourSingleton<CameraRig>.Instance;
            if (rig == null)
            {
                return;
            }
            // The rig transform is used as the head when no HMD transform exists.
            Transform head = ((rig.UnityXRHmdTransform != null) ? rig.UnityXRHmdTransform : rig.transform);
            Collider collider = findcollider("VRHeadset", head.position);
            if (collider == null)
            {
                return;
            }
            VRHeadset headset = collider.GetComponent<VRHeadset>();
            if (headset != null && headset.HasBeenPutOn)
            {
                putonuntil = 0f;
                MelonLogger.Msg("put_on_headset: headset is on");
                return;
            }
            Rigidbody attachedRigidbody = collider.attachedRigidbody;
            Transform body = ((attachedRigidbody != null) ? attachedRigidbody.transform : collider.transform);
            body.position += head.position - collider.bounds.center;
            // Velocities are cleared so physics does not carry the headset away between frames.
            // SyncTransforms makes the moved transform visible to physics queries at once.
            if (attachedRigidbody != null && !attachedRigidbody.isKinematic)
            {
                attachedRigidbody.velocity = Vector3.zero;
                attachedRigidbody.angularVelocity = Vector3.zero;
            }
            UnityEngine.Physics.SyncTransforms();
        }

        /// <summary>
        /// Builds the head pose from rig yaw and look pitch, then places both controller transforms
        /// in front of it. The spread term pulls the hands together as they come closer: at
        /// handstart or beyond, they sit 0.2 m to each side and 0.25 m down. With defaults,
        /// handdist 0.23 gives spread 0.5, so 0.1 m sideways and 0.125 m down. Punches add up to 1
        /// m forward and throws add their offset, both in head space.
        /// </summary>
        private static void handsinfront()
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return;
            }
            CameraRig rig = MonoBehaviourSingleton<CameraRig>.Instance;
            if (rig == null)
            {
                return;
            }
            Vector3 headpos = ((rig.UnityXRHmdTransform != null) ? rig.UnityXRHmdTransform.position : rig.transform.position + Vector3.up * headheight);
            Quaternion headrot = Quaternion.Euler(0f, rig.transform.eulerAngles.y, 0f) * Quaternion.Euler(pitch, 0f, 0f);
            lastheadrot = headrot;
            if (rig.UnityXRHmdTransform != null)
            {
                // The HMD transform gets the same pitch as headrot, so its orientation matches the
                // hands.
                rig.UnityXRHmdTransform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            }
            float spread = Mathf.Clamp01(Mathf.InverseLerp(handmin.Value, handstart.Value, handdist));
            float side = 0.2f * spread;
            float drop = -0.25f * spread;
            Vector3 rightpos = headpos + headrot * (new Vector3(side, drop, handdist + 1f * punchamount(punchrightat)) + throwoffset(throwrightat));
            Vector3 leftpos = headpos + headrot * (new Vector3(-side, drop, handdist + 1f * punchamount(punchleftat)) + throwoffset(throwleftat));
            place(rig.UnityXRRightControllerTransform, rightpos, headrot);
            place(rig.UnityXRLeftControllerTransform, leftpos, headrot);
            // Every hand controller is marked tracked on each call.
            for (int i = 0; i < VRHandController.all.Count; i++)
            {
                VRHandController hand = VRHandController.all[i];
                if (hand != null && hand.CurrentController != null)
                {
                    hand.CurrentController.isTracked = true;
                }
            }
        }

        /// <summary>
        /// Controller velocity as reported to the game. A throw on either side comes first, and the
        /// right side is checked before the left. Otherwise a punch gives 12.5 m/s outward, then -5
        /// m/s on the way back. This matches punchamount: 12.5 × 0.08 = 1 m out and 5 × 0.2 = 1 m
        /// back.
        /// </summary>
        public static Vector3 fakevelocity(VRInputManager.Controller controller, bool local)
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return Vector3.zero;
            }
            bool right = controller == VRInputManager.Controller.Right || controller == VRInputManager.Controller.Both;
            bool left = controller == VRInputManager.Controller.Left || controller == VRInputManager.Controller.Both;
            Vector3 velocity = Vector3.zero;
            if (right)
            {
                velocity = throwvelocity(throwrightat);
            }
            if (velocity == Vector3.zero && left)
            {
                velocity = throwvelocity(throwleftat);
            }
            if (velocity == Vector3.zero)
            {
                // The -10 start gives an elapsed time far beyond 0.28 s, so with no recent punch
                // the method returns zero. A right punch within its 0.38 s window wins over a left
                // one.
                float punchstart = -10f;
                if (right && Time.unscaledTime - punchrightat < 0.38f)
                {
                    punchstart = punchrightat;
                }
                else if (left && Time.unscaledTime - punchleftat < 0.38f)
                {
                    punchstart = punchleftat;
                }
                float elapsed = Time.unscaledTime - punchstart - 0.1f;
                if (elapsed < 0f || elapsed > 0.28f)
                {
                    return Vector3.zero;
                }
                velocity = lastheadrot * Vector3.forward * ((elapsed < 0.08f) ? 12.5f : -5f);
            }
            // Local requests get the velocity in rig space.
            if (local)
            {
                CameraRig rig = MonoBehaviourSingleton<CameraRig>.Instance;
                if (rig != null)
                {
                    velocity = rig.transform.InverseTransformDirection(velocity);
                }
            }
            return velocity;
        }

        /// <summary>
        /// Answers a button query for the given hand and axis, using the bindstate mode codes. It
        /// reports false unless both mouse and keyboard exist, the input manager has hands
        /// prepared, and at least one hand controller exists. Axes other than Trigger and Grip
        /// always read false.
        /// </summary>
        public static bool fakepress(VRInputManager.Controller controller, VRInputManager.Axis axis, int mode)
        {
            if (Mouse.current == null || Keyboard.current == null)
            {
                return false;
            }
            VRInputManager input = VRInputManager.Instance;
            if (input == null || !input.HandsPrepared || VRHandController.all.Count == 0)
            {
                return false;
            }
            bool right = controller == VRInputManager.Controller.Right || controller == VRInputManager.Controller.Both;
            bool left = controller == VRInputManager.Controller.Left || controller == VRInputManager.Controller.Both;
            bool pressed = false;
            if (axis == VRInputManager.Axis.Trigger)
            {
                // With one shared trigger key, the right hand gets it when it grips or the left
                // does not, and the left gets it only when it grips. If both grip, both get it.
                bool sharedkey = righttriggerkey.Value == lefttriggerkey.Value;
                if (right && (!sharedkey || griphold[1] || !griphold[0]))
                {
                    pressed |= bindstate(righttriggerkey, mode);
                }
                if (left && (!sharedkey || griphold[0]))
                {
                    pressed |= bindstate(lefttriggerkey, mode);
                }
            }
            if (axis == VRInputManager.Axis.Grip)
            {
                if (right)
                {
                    pressed |= gripstate(1, mode);
                }
                if (left)
                {
                    pressed |= gripstate(0, mode);
                }
            }
            // A held grip is also reported for 0.6 s after a punch starts, which covers the whole
            // 0.38 s punch motion.
            if (axis == VRInputManager.Axis.Grip && mode == 0)
            {
                if (right && Time.unscaledTime - punchrightat < 0.6f)
                {
                    pressed = true;
                }
                if (left && Time.unscaledTime - punchleftat < 0.6f)
                {
                    pressed = true;
                }
            }
            return pressed;
        }

        private static void fakeheadset()
        {
            // Once per second of unscaled time, and only without an XR input subsystem, enables
            // dev movement and raises the mounted-state event with true. The timer advances even
            // when XR is present.
            if (Time.unscaledTime >= nextfakeheadsetat)
            {
                nextfakeheadsetat = Time.unscaledTime + 1f;
                if (UnityXRManager.CurrentInputSubsystem != null)
                {
                    return;
                }
                CameraRig._devMoveEnabled = true;
                UnityXRManager xr = UnityXRManager.Instance;
                if (xr != null && xr.m_HMDMountedStateChanged != null)
                {
                    xr.m_HMDMountedStateChanged.Invoke(true);
                }
            }
        }

        private static void lookandwalk()
        {
            if (UnityXRManager.CurrentInputSubsystem != null)
            {
                return;
            }
            CameraRig rig = MonoBehaviourSingleton<CameraRig>.Instance;
            if (rig == null)
            {
                return;
            }
            Transform transform = rig.transform;
            Mouse mouse = Mouse.current;
            // Yaw is taken from the rig once, and again after each recentre clears gotyaw, so
            // mouse look continues from the rig's heading.
            if (!gotyaw)
            {
                gotyaw = true;
                yaw = transform.eulerAngles.y;
            }
            // Mouse look needs the lock on, focus, and the refocus frames over.
            if (mouse != null && mouselocked && relockframes == 0 && Application.isFocused)
            {
                Vector2 delta = mouse.delta.ReadValue();
                yaw += delta.x * looksensitivity.Value;
                pitch = Mathf.Clamp(pitch - delta.y * looksensitivity.Value, -89f, 89f);
                transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
            // Pitch is applied to the head every frame, even when the mouse is not moving.
            if (rig.Head != null)
            {
                rig.Head.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            }
            Vector3 move = Vector3.zero;
            if (held(forwardkey))
            {
                move += transform.forward;
            }
            if (held(backkey))
            {
                move -= transform.forward;
            }
            if (held(rightkey))
            {
                move += transform.right;
            }
            if (held(leftkey))
            {
                move -= transform.right;
            }
            // y is cleared so walking stays on the horizontal plane even if the rig is tilted.
            // Normalising keeps diagonals at the same speed: W and D with the default 2.5 give (1,
            // 0, 1) normalised times 2.5, still 2.5 m/s.
            move.y = 0f;
            if (move != Vector3.zero)
            {
                transform.position += move.normalized * walkspeed.Value * Time.unscaledDeltaTime;
            }
        }
    }
}
