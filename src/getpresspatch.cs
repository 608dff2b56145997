/*
 * Harmony postfix on ActionInputSystem.GetPress: with no XR input subsystem, a held state from
 * fakepress (mode 0) forces the result true, never false.
 */
using HarmonyLib;
using Il2Cpp;

namespace SuperFlat
{
    [HarmonyPatch(typeof(ActionInputSystem), "GetPress")]
    public static class getpresspatch
    {
        public static void Postfix(VRInputManager.Controller controller, VRInputManager.Axis axis, ref bool __result)
        {
            if (UnityXRManager.CurrentInputSubsystem == null && mainclass.fakepress(controller, axis, 0))
            {
                __result = true;
            }
        }
    }
}
