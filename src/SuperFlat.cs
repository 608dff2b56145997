/*
 * Harmony postfixes on the game's controller input queries layer simulated input from mainclass
 * over the real results. The button and axis patches act only while UnityXRManager has no current
 * input subsystem, and pass fakepress a mode number: 1 for press-down, 2 for press-up, 0 for
 * value. The velocity patches run regardless of that subsystem and replace the result whenever
 * fakevelocity returns a non-zero vector.
 */
using UnityEngine;
using Il2Cpp;
using HarmonyLib;
using MelonLoader;
using Il2CppInterop.Runtime;   


namespace SuperFlat
{
/// <summary>
/// A false fakepress leaves the game's own result untouched, so simulated input can add presses but
/// never cancel a real one.
/// </summary>
[HarmonyPatch(typeof(ActionInputSystem),nameof(ActionInputSystem.GetPressDown))]
public static class getpressdownpatch { public static void Postfix(VRInputManager.Controller controller,VRInputManager.Axis axis,ref bool __result) { if (UnityXRManager.CurrentInputSubsystem == null) if (mainclass.fakepress(controller,axis,1)){__result = true;} } }
[HarmonyPatch(typeof(ActionInputSystem),nameof(ActionInputSystem.GetPressUp))]
public static class getpressuppatch { public static void Postfix(VRInputManager.Controller controller,VRInputManager.Axis axis,ref bool __result) { if (UnityXRManager.CurrentInputSubsystem == null) if (mainclass.fakepress(controller,axis,2)){__result = true;} } }
/// <summary>
/// Any simulated press reports the full analog value 1.0, whatever the original reading was.
/// </summary>
[HarmonyPatch(typeof(ActionInputSystem),nameof(ActionInputSystem.GetValue))]
public static class getvaluepatch { public static void Postfix(VRInputManager.Controller controller,VRInputManager.Axis axis, ref float __result) { if (UnityXRManager.CurrentInputSubsystem == null) if (mainclass.fakepress(controller,axis,0)){__result = 1.0f;} } }
/// <summary>
/// Zero counts as "no override", so a simulated velocity of exactly zero cannot be injected.
/// </summary>
[HarmonyPatch(typeof(ActionInputSystem),nameof(ActionInputSystem.GetLocalVelocity))]
public static class actionlocalvelocitypatch { public static void Postfix(VRInputManager.Controller controller, ref Vector3 __result) { Vector3 result = mainclass.fakevelocity(controller,true); if (result != Vector3.zero) {__result = result;} } }
[HarmonyPatch(typeof(VRInputManager),nameof(VRInputManager.GetLocalVelocity))]
public static class localvelocitypatch { public static void Postfix(VRInputManager.Controller controller, ref Vector3 __result) { Vector3 result = mainclass.fakevelocity(controller,true); if (result != Vector3.zero) {__result = result;} } }
/// <summary>
/// Raw and aim velocity pass false to fakevelocity, whereas both local-velocity patches pass true.
/// </summary>
[HarmonyPatch(typeof(VRInputManager),nameof(VRInputManager.GetRawVelocity))]
public static class rawvelocitypatch { public static void Postfix(VRInputManager.Controller controller, ref Vector3 __result) { Vector3 result = mainclass.fakevelocity(controller,false); if (result != Vector3.zero) {__result = result;} } }
[HarmonyPatch(typeof(VRInputManager),nameof(VRInputManager.GetAimVelocity))]
public static class aimvelocitypatch { public static void Postfix(VRInputManager.Controller controller, ref Vector3 __result) { Vector3 result = mainclass.fakevelocity(controller,false); if (result != Vector3.zero) {__result = result;} } }

}
