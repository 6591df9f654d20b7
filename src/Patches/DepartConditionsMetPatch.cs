using System;
using System.Reflection;
using HarmonyLib;
using Mafi;
using Mafi.Core.Trains;

namespace EVVANOR.SmartTrainStation.Patches;

/// <summary>
/// Harmony postfix on <c>Train.DepartConditionsMet</c> that checks
/// if the current station has user-defined depart conditions.
///
/// - Only tightens the vanilla result: departure is blocked when an enabled
///   condition is not met
/// - Uses try-catch to gracefully skip execution if any error occurs
/// </summary>
[HarmonyPatch(typeof(Train), nameof(Train.DepartConditionsMet))]
internal static class DepartConditionsMetPatch {
    /// <summary>
    /// Private field, read by reflection; it is null when the field is not found, and then every
    /// call throws inside the try and is logged.
    /// </summary>
    private static readonly FieldInfo s_trainsManagerField =
        AccessTools.Field(typeof(Train), "m_trainsManager");

    /// <summary>
    /// Can only change true to false, so it never lets a train leave earlier than the base rule
    /// does.
    /// </summary>
    internal static void Postfix(Train __instance, ref bool __result) {
        if (!__result) {
            // Vanilla check already fails — no need to do anything
            return;
        }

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

            var stationDepartRoot = group.StationRootEntity;

            var rootWithRules = stationDepartRoot as ITrainStationRootWithRules;
            // Only roots that carry arrival rules can be checked, because each condition looks up
            // its product's rule.
            if (rootWithRules == null) return;

            // Only proceed if the station has depart conditions set
            if (!StationDepartConditionManager.HasAnyCondition(stationDepartRoot)) return;

            Log.Info($"[EVVANOR.SmartTrainStation] DepartConditionsMet check: station={stationDepartRoot.Id}");

            foreach (var condition in StationDepartConditionManager.GetConditions(stationDepartRoot)) {
                if (!condition.IsEnabled) continue;

                // A condition for a product without an arrival rule is skipped and never blocks
                // departure.
                if (!rootWithRules.ArrivalRules.TryGetValue(condition.Product, out var arrivalRule)) {
                    continue;
                }

                var (current, capacity) = group.ComputeStorageTotals(arrivalRule, true);

                // The first enabled condition not met blocks departure; the rest are not checked.
                if (!condition.IsMet(current, capacity)) {
                    __result = false;
                    break;
                }
            }
        } catch (Exception e) {
            // Any exception leaves the result as the base check returned it, so an error never
            // holds a train back.
            Log.Warning($"[EVVANOR.SmartTrainStation] Depart condition check failed: {e.Message}");
        }
    }
}
