// Stand-in for the game's own classes (namespace Il2Cpp): the VR input queries, the XR manager, the
// launch screen, the camera rig, the hand controllers and the headset prop of the intro room. With no
// headset the input queries answer false, 0 and zero; the mod's Harmony postfixes change those answers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Il2Cpp
{
    public static class ActionInputSystem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetPress(VRInputManager.Controller controller, VRInputManager.Axis axis) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetPressDown(VRInputManager.Controller controller, VRInputManager.Axis axis) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetPressUp(VRInputManager.Controller controller, VRInputManager.Axis axis) => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetValue(VRInputManager.Controller controller, VRInputManager.Axis axis) => 0f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetLocalVelocity(VRInputManager.Controller controller) => Vector3.zero;
    }

    public class VRInputManager
    {
        public enum Controller
        {
            Left,
            Right,
            Both
        }

        public enum Axis
        {
            Trigger,
            Grip
        }

        public static VRInputManager Instance;

        /// <summary>Set by the game once both hand controllers are set up.</summary>
        public bool HandsPrepared;

        public VRInputManager() { Instance = this; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 GetLocalVelocity(Controller controller) => Vector3.zero;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 GetRawVelocity(Controller controller) => Vector3.zero;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector3 GetAimVelocity(Controller controller) => Vector3.zero;
    }

    public class UnityXRManager
    {
        /// <summary>Null while no headset is connected.</summary>
        public static XRInputSubsystem CurrentInputSubsystem;

        public static UnityXRManager Instance;

        /// <summary>Raised when the headset is put on or taken off; the game records the state.</summary>
        public Action<bool> m_HMDMountedStateChanged;

        public bool HMDMounted;

        public UnityXRManager()
        {
            Instance = this;
            m_HMDMountedStateChanged = mounted => HMDMounted = mounted;
        }
    }

    /// <summary>A level load that waits for permission before its scene becomes active.</summary>
    public class LevelLoad
    {
        public string sceneName;

        public void AllowSceneActivation()
        {
            SceneManager.LoadScene(sceneName);
            VRLaunch._i = null;
        }
    }

    /// <summary>The launch screen. Left alone it never goes on: nothing starts the saved level's load.</summary>
    public class VRLaunch
    {
        public static VRLaunch _i;

        public string savedLevel = "SavedLevel";
        public LevelLoad asyncLoad;
        public bool loadCompleted;

        public VRLaunch()
        {
            _i = this;
            SceneManager.LoadScene("VRLaunch");
        }

        public static void LoadSavedLevel()
        {
            _i.asyncLoad = new LevelLoad { sceneName = _i.savedLevel };
        }

        public void OnLoadCompleted()
        {
            loadCompleted = true;
        }
    }

    public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance;

        protected internal override void Awake() { Instance = this as T; }
    }

    public class CameraRig : MonoBehaviourSingleton<CameraRig>
    {
        public static bool _devMoveEnabled;

        public Transform UnityXRHmdTransform;
        public Transform Head;
        public Transform UnityXRLeftControllerTransform;
        public Transform UnityXRRightControllerTransform;

        /// <summary>The stand-in level's start point is the origin.</summary>
        public void AutoPosition()
        {
            transform.position = Vector3.zero;
        }

        /// <summary>The stand-in level's start heading is +z.</summary>
        public void AutoRotate()
        {
            transform.rotation = Quaternion.identity;
        }
    }

    public class VRController
    {
        public bool isTracked;
    }

    public class VRHandController
    {
        public static List<VRHandController> all = new List<VRHandController>();

        public VRController CurrentController = new VRController();

        public VRHandController() { all.Add(this); }
    }

    /// <summary>The headset prop of the intro room, which the player is meant to put on.</summary>
    public class VRHeadset : MonoBehaviour
    {
        private bool putOn;

        /// <summary>True from the first time the game finds the prop within 0.2 m of the head.</summary>
        public bool HasBeenPutOn
        {
            get
            {
                Transform head = MonoBehaviourSingleton<CameraRig>.Instance?.UnityXRHmdTransform;
                putOn |= head != null && (GetComponent<Collider>().bounds.center - head.position).magnitude < 0.2f;
                return putOn;
            }
        }
    }
}
