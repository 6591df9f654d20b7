using System;
using System.Reflection;
using HarmonyLib;
using Mafi;
using Mafi.Base.Prototypes.Trains;
using Mafi.Core.Trains;

namespace EVVANOR.SmartTrainStation.Patches;

/// <summary>
/// Harmony postfix on <c>Train.StationInactiveDuration</c> property getter.
///
/// When an unloading smart station module still holds cargo,
/// this returns a zero duration so the train does not depart prematurely.
///
/// - Uses try-catch to gracefully skip execution if any error occurs
/// - Only affects stations that have smart station modules in unloading mode with cargo
/// </summary>
[HarmonyPatch(typeof(Train), nameof(Train.StationInactiveDuration), MethodType.Getter)]
internal static class StationInactiveDurationPatch {
    private static readonly FieldInfo s_trainsManagerField =
        AccessTools.Field(typeof(Train), "m_trainsManager");

    /// <summary>
    /// Runs on every getter call; it only ever replaces the result with zero and never lengthens
    /// it.
    /// </summary>
    internal static void Postfix(Train __instance, ref Duration __result) {
        try {
            // Train must be at a station
            if (__instance.CurrentStation.IsNone) return;

            var currentStation = __instance.CurrentStation.Value;

            // Get TrainStationGroup via the TrainsManager
            var trainsManager = (TrainsManager)s_trainsManagerField.GetValue(__instance)!;
            if (trainsManager == null) return;

            if (!trainsManager.TrainStationManager.TrainStationEntities.TryGetValue(currentStation, out var group)) {
                return;
            }

            // Check all stations in the group for unloading smart station modules holding cargo
            foreach (var stationEntity in group.StationEntities) {
                // Non-module station entities and modules that are not smart are ignored.
                var module = stationEntity.Station as TrainStationModule;
                if (module == null || !SmartStationPatch.IsSmartStationModule(module)) continue;
                // Only unloading modules count; a loading smart module with cargo never holds the
                // train.
                if (!module.IsForLoading && !module.IsEmpty) {
                    // An unloading smart station module is still holding cargo.
                    // Report no inactivity so the train does not depart.
                    __result = Duration.Zero;
                    break;
                }
            }
        } catch (Exception e) {
            Log.Warning($"[EVVANOR.SmartTrainStation] Inactive duration check failed: {e.Message}");
        }
    }
}
