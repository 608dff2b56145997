// One test a job of shared/jobs.md, then the branches they rest on, all through the example host and
// the patched game queries. The mod keeps its state in statics and time only runs forward, so the tests
// share one host, run one at a time, and each begins by bringing about the state it needs.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Il2Cpp;
using SuperFlat.Example;
using Tomlet;
using Tomlet.Models;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Xunit;

namespace SuperFlat.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Relative to the current directory, which the static constructor points at a fresh
        /// folder; it matches where MelonPreferences puts the file (current directory, then
        /// UserData/MelonPreferences.cfg), and Example joins it to the child's working folder.
        /// </summary>
        private const string SettingsFile = "UserData/MelonPreferences.cfg";
        private static readonly Host host;
        /// <summary>
        /// The settings text as first written by the mod. Settings edits a copy of this, so each
        /// call starts again from the defaults rather than from the last override.
        /// </summary>
        private static readonly string defaults;

        /// <summary>Runs before the first test: a static constructor is not deferred to a first use.</summary>
        static JobTests()
        {
            // Must come before the host is built, because the preferences path is taken from the
            // current directory; an empty folder means the file the host writes holds only
            // defaults.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("superflat").FullName);
            host = new Host();
            host.Run("600"); // past the launch screen and the recentre
            // Read after the 600 frames, by which time the mod has written its preferences file.
            defaults = File.ReadAllText(SettingsFile);
        }

        /// <summary>Writes the settings file with those "key = value" lines in place of the defaults, and reloads it.</summary>
        private static void Settings(params string[] lines)
        {
            // Each line overrides a whole line: its key is the text before the first space, so
            // "go_forward = \"w\"" replaces the line matching ^go_forward = .*$. Multiline makes ^
            // and $ match at each line. A key absent from the text changes nothing.
            string text = defaults;
            foreach (string line in lines)
            {
                text = Regex.Replace(text, $"^{line.Split(' ')[0]} = .*$", line, RegexOptions.Multiline);
            }
            File.WriteAllText(SettingsFile, text);
            // Called with no lines, this restores the defaults, which is how the finally blocks
            // undo their overrides.
            Assert.Equal("preferences loaded", host.Run("reload"));
        }

        /// <summary>Starts the example as its own process in that folder, with that input.</summary>
        private static string Example(string folder, string input)
        {
            // Runs the built Example.dll through dotnet in the given folder; the path is quoted in
            // case it holds spaces.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\"")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using Process process = Process.Start(start);
            process.StandardInput.Write(input);
            // Closing standard input makes ReadLine return null, which ends the example's loop.
            // With empty input the process only builds its host and exits.
            process.StandardInput.Close();
            // Output is read to the end before waiting, so a full output pipe cannot block the
            // child while the test waits on it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        private static Transform Hmd => host.Rig.UnityXRHmdTransform;
        /// <summary>
        /// The head's world forward: the HMD's world rotation applied to +z.
        /// </summary>
        private static Vector3 Look => Hmd.rotation * Vector3.forward;

        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

        /// <summary>Lets punches and throws run out, and locks the mouse if it is free.</summary>
        private static void Settle()
        {
            // The empty frame releases any key held by the previous command, so the LeftShift
            // below changes state and registers as pressed this frame; ButtonControl only reports
            // a press in the frame its state changes.
            host.Run("1");
            // LeftShift toggles the lock (J6), so it is pressed only when unlocked; pressing it
            // unconditionally would free a locked mouse.
            if (Cursor.lockState != CursorLockMode.Locked)
            {
                host.Run("1 LeftShift");
            }
            // Enough for the longest sequences here: the punch in J11 and the throw in J12 each
            // end about 41 frames after they start.
            host.Run("60");
        }

        [Fact]
        public void J1_FirstStartWritesEverySettingAndEditsApplyAtTheNextStart()
        {
            // A new folder, so the child finds no settings file and writes every default.
            string folder = Directory.CreateTempSubdirectory("superflat").FullName;
            string file = Path.Combine(folder, SettingsFile);
            Example(folder, "");
            TomlTable table = new TomlParser().Parse(File.ReadAllText(file)).GetSubTable("SuperFlat");
            // The test expects 23 keys in the mod's table.
            Assert.Equal(23, table.Keys.Count);
            Assert.Equal("W", table.GetString("go_forward"));
            Assert.Equal("key to move forward", table.GetValue("go_forward").Comments.PrecedingComment);
            // Holds because the entry writes a float through decimal, as 0.1 rather than its
            // double expansion.
            Assert.Equal(0.1f, table.GetFloat("sensetitivy_look"));
            Assert.True(table.GetBoolean("is_mouse_lock"));
            File.WriteAllText(file, File.ReadAllText(file).Replace("go_forward = \"W\"", "go_forward = \"I\"").Replace("go_speed = 2.5", "go_speed = 5"));
            // The rig starts at the origin facing +z (AutoPosition, AutoRotate), so a second of
            // forward at speed 5 gives z 5.00 in Vector3's two-decimal format; at the default 2.5
            // it would be 2.50.
            Assert.Contains("rig (0.00, 0.00, 5.00)", Example(folder, "60 I"));
        }

        [Fact]
        public void J2_KeyNamesIgnoreCaseAndUnknownNamesAreUnbound()
        {
            Settle();
            try
            {
                // Lower-case names must still bind; "None", the empty string and "Nonsense" must
                // leave back, left and right unbound. The triggers move to Mouse5 and Mouse4.
                Settings("go_forward = \"w\"", "crouch = \"leftctrl\"", "go_back = \"None\"", "go_left = \"\"", "go_right = \"Nonsense\"",
                    "theright_trigger = \"Mouse5\"", "theleft_trigger = \"Mouse4\"");
                Vector3 start = host.Rig.transform.position;
                // Only W may move the rig, so 60 frames give 2.5 forward as with W alone; LeftCtrl
                // must crouch and Mouse4 must press the left trigger.
                host.Run("60 W S A D LeftCtrl Mouse0 Mouse1 Mouse2 Mouse3 Mouse4");
                Near(start + host.Rig.transform.forward * 2.5f, host.Rig.transform.position);
                // Crouched height is 0.8, against 1.7 standing (J5).
                Assert.Equal(0.8f, Hmd.localPosition.y, 3);
                Assert.True(host.Left.Trigger.Press);
                Assert.False(host.Right.Trigger.Press);
            }
            finally
            {
                Settings();
            }
        }

        [Fact]
        public void J3_StalledLaunchScreenLoadsAtSixAndActivatesAtEight()
        {
            // Its constructor makes this the current launch screen and activates the VRLaunch
            // scene.
            VRLaunch launch = new VRLaunch();
            // 355 frames is still under six seconds at 60 frames a second; 365 is past 360, so the
            // load must have started by the next check.
            host.Run("355");
            Assert.Null(launch.asyncLoad);
            host.Run("10");
            Assert.Equal("SavedLevel", launch.asyncLoad.sceneName);
            Assert.True(launch.loadCompleted);
            // 470 frames in, activation has not come; by 485, past 480 (eight seconds), the saved
            // level must be active.
            host.Run("105");
            Assert.Equal("VRLaunch", SceneManager.GetActiveScene().name);
            host.Run("15");
            Assert.Equal("SavedLevel", SceneManager.GetActiveScene().name);
            // AllowSceneActivation clears the current launch screen.
            Assert.Null(VRLaunch._i);
            host.Run("125"); // and past the recentre in the new scene
        }

        [Fact]
        public void J4_FakeHeadsetIsRaisedOnceASecond()
        {
            // Both flags are cleared so the loop measures only frames that the mod sets them on.
            CameraRig._devMoveEnabled = false;
            host.XR.HMDMounted = false;
            for (int frames = 0; !CameraRig._devMoveEnabled; frames++)
            {
                // Allows one second plus a margin, since the loop can start anywhere in the mod's
                // cycle.
                Assert.True(frames < 62);
                host.Run("1");
            }
            Assert.True(host.XR.HMDMounted);
            CameraRig._devMoveEnabled = false;
            // After the flag is cleared again, 58 frames must not raise it but 61 must, so the
            // period lies between 59 and 61 frames.
            host.Run("58");
            Assert.False(CameraRig._devMoveEnabled);
            host.Run("3");
            Assert.True(CameraRig._devMoveEnabled);
        }

        [Fact]
        public void J5_RigIsRecentredTwoSecondsIntoANewSceneAndHeadCrouches()
        {
            Settle();
            // A direct scene load counts as a new scene and starts the recentre timer.
            SceneManager.LoadScene("Level2");
            // Walking and turning put the rig off the origin and off its heading.
            host.Run("60 W look=100,0");
            Assert.NotEqual(Vector3.zero, host.Rig.transform.position);
            // 60 plus 70 is 130 frames, past two seconds (120), so AutoPosition must have set the
            // origin and AutoRotate the +z heading.
            host.Run("70");
            Near(Vector3.zero, host.Rig.transform.position);
            host.Run("1 look=10,0"); // looking goes on from the recentred heading
            // 10 look units times the default look sensitivity of 0.1 give 1 degree from the
            // recentred heading.
            Assert.Equal(1f, Host.Signed(host.Rig.transform.eulerAngles.y), 2);
            Assert.Equal(1.7f, Hmd.localPosition.y, 3);
            // Crouching holds while the key is down and ends within 30 frames of release.
            host.Run("30 LeftCtrl");
            Assert.Equal(0.8f, Hmd.localPosition.y, 3);
            host.Run("30");
            Assert.Equal(1.7f, Hmd.localPosition.y, 3);
        }

        [Fact]
        public void J6_ToggleFlipsTheLockAndFocusFreesItForTwoFrames()
        {
            Settle();
            host.Run("1 LeftShift");
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            // An empty frame between toggles, so the next LeftShift is a fresh press.
            host.Run("1");
            host.Run("1 LeftShift");
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
            // The test expects the mouse to stay free for the two focused frames after focus
            // returns, and to lock again on the third.
            host.Run("5 unfocused");
            host.Run("2");
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            host.Run("1");
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        }

        [Fact]
        public void J7_MouseTurnsRigAndHeadAndKeysWalkLevel()
        {
            Settle();
            float heading = host.Rig.transform.eulerAngles.y;
            // A huge upward look must clamp the head's pitch at -89, not wrap past it.
            host.Run("1 look=0,100000");
            Assert.Equal(-89f, Host.Signed(host.Rig.Head.localRotation.eulerAngles.x), 1);
            // A further 890 × 0.1 = 89 degrees stays clamped, while 100 turns the rig by 10
            // degrees.
            host.Run("1 look=100,890");
            Assert.Equal(-89f, Host.Signed(host.Rig.Head.localRotation.eulerAngles.x), 1);
            // Pitch must be stored clamped: -89 degrees takes it from -89 to exactly 0, not back
            // toward the unclamped total.
            host.Run("1 look=0,-890");
            Assert.Equal(0f, Host.Signed(host.Rig.Head.localRotation.eulerAngles.x), 1);
            // Yaw went only on the rig: 100 × 0.1 = 10 degrees.
            Assert.Equal(10f, Host.Signed(host.Rig.transform.eulerAngles.y - heading), 1);
            Vector3 start = host.Rig.transform.position;
            // The diagonal is normalised, so W and D together must still cover 2.5 in 60 frames.
            // The rig's forward carries no pitch, since pitch sits on Head.
            Vector3 diagonal = (host.Rig.transform.forward + host.Rig.transform.right).normalized;
            host.Run("60 W D");
            Near(start + diagonal * 2.5f, host.Rig.transform.position);
        }

        [Fact]
        public void J8_HandsSitInFrontOfTheHeadAndTheWheelMovesThem()
        {
            Settle();
            foreach (VRHandController hand in VRHandController.all)
            {
                // Marked untracked so the test can show the mod marking every hand tracked again.
                hand.CurrentController.isTracked = false;
            }
            // A 15-degree head turn (150 × 0.1), so the offsets are checked in head space.
            host.Run("1 look=0,-150");
            void HandsAt(float distance, float side, float drop)
            {
                // Offsets are in HMD space: the right hand at +side, the left mirrored at -side,
                // both dropped and pushed forward by distance.
                Near(Hmd.position + Hmd.rotation * new Vector3(side, drop, distance), host.Rig.UnityXRRightControllerTransform.position);
                Near(Hmd.position + Hmd.rotation * new Vector3(-side, drop, distance), host.Rig.UnityXRLeftControllerTransform.position);
            }
            HandsAt(0.45f, 0.2f, -0.25f);
            Assert.All(VRHandController.all, hand => Assert.True(hand.CurrentController.isTracked));
            // Each scrolled frame moves the hands 0.05, whatever the scroll size: a scroll of 3
            // takes 0.45 to 0.5.
            host.Run("1 scroll=3");
            HandsAt(0.5f, 0.2f, -0.25f);
            // 0.5 − 40 × 0.05 would fall below zero, so distance stops at its minimum 0.01, where
            // side and drop collapse to 0.
            host.Run("40 scroll=-1");
            HandsAt(0.01f, 0f, 0f);
            host.Run("40 scroll=1");
            // 40 frames up stop at the maximum 1.2. Then 1.2 − 15 × 0.05 = 0.45, back to the
            // default.
            HandsAt(1.2f, 0.2f, -0.25f);
            host.Run("15 scroll=-1");
            HandsAt(0.45f, 0.2f, -0.25f);
        }

        [Fact]
        public void J9_TriggerKeysAnswerTheGamesQueries()
        {
            Settle();
            host.Run("1 Mouse1");
            // AxisReading holds press, down, up and value: the first held frame is both press and
            // down, with value 1.
            Assert.Equal(new AxisReading(true, true, false, 1f), host.Right.Trigger);
            Assert.Equal(new AxisReading(false, false, false, 0f), host.Left.Trigger);
            host.Run("5 Mouse1");
            Assert.Equal(new AxisReading(true, false, false, 1f), host.Right.Trigger);
            host.Run("1");
            // The release frame reports up and value 0.
            Assert.Equal(new AxisReading(false, false, true, 0f), host.Right.Trigger);
            host.Run("1 Mouse0");
            Assert.Equal(new AxisReading(true, true, false, 1f), host.Left.Trigger);
        }

        [Fact]
        public void J9_SharedTriggerKeyFollowsWhatTheHandsHold()
        {
            Settle();
            try
            {
                // Mouse1 now drives both triggers.
                Settings("theleft_trigger = \"Mouse1\"");
                host.Run("1 Mouse1");
                // With both hands empty, only the right trigger must answer.
                Assert.Equal((true, false), (host.Right.Trigger.Press, host.Left.Trigger.Press));
                host.Run("8");
                // Eight frames after that press, only the right hand carries punch velocity, since
                // a trigger on an empty hand punches (J11).
                Assert.Equal((true, false), (host.Right.Raw != Vector3.zero, host.Left.Raw != Vector3.zero));
                // Q grips the left hand. Once only the left hand holds, the shared key must go to
                // it, and the right no longer punches.
                host.Run("60 Q");
                host.Run("1 Mouse1");
                Assert.Equal((false, true), (host.Right.Trigger.Press, host.Left.Trigger.Press));
                host.Run("8");
                Assert.Equal(Vector3.zero, host.Right.Raw);
                // E grips the right hand too; with both holding, both triggers must press.
                host.Run("1 E");
                host.Run("1 Mouse1");
                Assert.Equal((true, true), (host.Right.Trigger.Press, host.Left.Trigger.Press));
                // Each grip key toggles, so pressing Q and E again releases both hands.
                host.Run("1 Q");
                host.Run("1 E");
            }
            finally
            {
                Settings();
            }
        }

        [Fact]
        public void J10_GripKeyTogglesThatHandsGrip()
        {
            Settle();
            // The first frame after the toggle is press and down at value 1. The grip stays held
            // with no key down, and a second Q releases it.
            host.Run("1 Q");
            Assert.Equal(new AxisReading(true, true, false, 1f), host.Left.Grip);
            Assert.False(host.Right.Grip.Press);
            host.Run("3");
            Assert.Equal(new AxisReading(true, false, false, 1f), host.Left.Grip);
            host.Run("1 Q");
            Assert.Equal(new AxisReading(false, false, true, 0f), host.Left.Grip);
        }

        [Fact]
        public void J11_PunchPushesTheHandOutWithVelocityAndGrip()
        {
            Settle();
            // A 30-degree turn (300 × 0.1), so Look is not along an axis.
            host.Run("1 look=300,0");
            Vector3 rest = host.Rig.UnityXRRightControllerTransform.position;
            host.Run("1 X");
            host.Run("8");
            // Eight frames into a punch the hand moves out at 12.5 along Look; Local is the same
            // velocity in the rig's space.
            Near(Look * 12.5f, host.Right.Raw);
            Near(host.Rig.transform.InverseTransformDirection(Look * 12.5f), host.Right.Local);
            Assert.Equal(Vector3.zero, host.Left.Raw);
            host.Run("3");
            // After the outward stroke the hand is nearly a metre from rest. Four frames later it
            // returns at 5 along -Look.
            Assert.True((host.Rig.UnityXRRightControllerTransform.position - rest).magnitude > 0.95f);
            host.Run("4");
            Near(Look * -5f, host.Right.Raw);
            host.Run("10");
            Assert.Equal(Vector3.zero, host.Right.Raw);
            // Back at rest with no velocity. The grip closed by the punch is still held, and must
            // let go within 15 more frames.
            Near(rest, host.Rig.UnityXRRightControllerTransform.position);
            Assert.True(host.Right.Grip.Press);
            host.Run("15");
            Assert.False(host.Right.Grip.Press);
        }

        [Fact]
        public void J11_TriggerPunchesOnlyAnEmptyHandWhileLocked()
        {
            Settle();
            host.Run("1 Mouse0");
            host.Run("8");
            Near(Look * 12.5f, host.Left.Raw);
            // Q grips the left hand, so its trigger must not punch; Q again releases it.
            host.Run("60 Q");
            host.Run("1 Mouse0");
            host.Run("8");
            Assert.Equal(Vector3.zero, host.Left.Raw);
            host.Run("1 Q");
            // One LeftShift press frees the mouse, since only its first frame counts; with the
            // mouse free the trigger must not punch. The next test's Settle locks it again.
            host.Run("60 LeftShift");
            host.Run("1 Mouse0");
            host.Run("8");
            Assert.Equal(Vector3.zero, host.Left.Raw);
        }

        [Fact]
        public void J12_ThrowWindsUpReleasesAndFlies()
        {
            Settle();
            host.Run("1 V");
            // The throw grips at once. Its first six frames are a wind-up with no velocity.
            Assert.True(host.Right.Grip.Press);
            host.Run("6");
            Assert.Equal(Vector3.zero, host.Right.Raw);
            host.Run("4");
            // Release velocity is Look raised by 0.35 upward, normalised and scaled to 6.
            Near((Look + Vector3.up * 0.35f).normalized * 6f, host.Right.Raw);
            host.Run("4");
            Assert.True(host.Right.Grip.Press);
            host.Run("1");
            // The grip lets go on the fifteenth frame of the throw, the release frame reading up
            // at value 0.
            Assert.Equal(new AxisReading(false, false, true, 0f), host.Right.Grip);
            host.Run("1 E"); // the grip toggle is ignored during the throw
            Assert.False(host.Right.Grip.Down);
            host.Run("4");
            Assert.Equal(Vector3.zero, host.Right.Raw);
            host.Run("20");
            Assert.False(host.Right.Grip.Press);
        }

        [Fact]
        public void J13_PutOnHeadsetDropsWhatIsHeldAndPullsTheHeadsetOn()
        {
            Settle();
            // Origin, near the headset prop.
            host.Rig.transform.position = Vector3.zero;
            host.Run("1 Q");
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            // MelonLogger.Msg writes to the console, so swapping Console.Out captures the mod's
            // lines.
            Console.SetOut(log);
            try
            {
                host.Run("1 H");
                // H must drop the left hand's grip in its own frame; two more frames must bring
                // the headset within 0.2 m of the HMD.
                Assert.True(host.Left.Grip.Up);
                host.Run("2");
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave later output captured.
                Console.SetOut(console);
            }
            Assert.True(host.Headset.HasBeenPutOn);
            Near(Hmd.position, host.Headset.transform.position);
            // The "[SuperFlat]" prefix is the mod's name from its MelonInfo attribute.
            Assert.Contains("[SuperFlat] put_on_headset: releasing and holding the headset on your head", log.ToString());
            Assert.Contains("[SuperFlat] put_on_headset: headset is on", log.ToString());
        }

        [Fact]
        public void J14_WithARealHeadsetTheGameAndRigAreLeftAlone()
        {
            Settle();
            // Free the mouse first, so a lock applied under a headset would show.
            host.Run("1 LeftShift");
            Vector3 rig = host.Rig.transform.position, hand = host.Rig.UnityXRRightControllerTransform.position;
            // A non-null subsystem stands for a connected headset.
            UnityXRManager.CurrentInputSubsystem = new XRInputSubsystem();
            try
            {
                // Trigger, walk, toggle and look for 20 frames, all of which must be ignored: no
                // trigger reading, no hand velocity, rig and hand unmoved, mouse still free.
                host.Run("20 Mouse1 W LeftShift look=50,50");
                Assert.Equal(new AxisReading(false, false, false, 0f), host.Right.Trigger);
                Assert.Equal(Vector3.zero, host.Right.Raw);
                Assert.Equal(rig, host.Rig.transform.position);
                Assert.Equal(hand, host.Rig.UnityXRRightControllerTransform.position);
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
            }
            finally
            {
                // Cleared in finally, since this static is shared with every later test.
                UnityXRManager.CurrentInputSubsystem = null;
            }
        }

        [Fact]
        public void PressesNeedPreparedHandsAndBothDevices()
        {
            Settle();
            host.Input.HandsPrepared = false;
            host.Run("1 Mouse1");
            // Restored before the assertion; the reading was already taken during that frame.
            host.Input.HandsPrepared = true;
            Assert.False(host.Right.Trigger.Press);
            Keyboard keyboard = Keyboard.current;
            // No keyboard: a mouse trigger alone must not press.
            Keyboard.current = null;
            try
            {
                host.Run("1 Mouse1");
                Assert.False(host.Right.Trigger.Press);
            }
            finally
            {
                Keyboard.current = keyboard;
            }
            host.Run("1 Mouse1");
            // With prepared hands and both devices the same press must register.
            Assert.True(host.Right.Trigger.Press);
        }
    }
}
