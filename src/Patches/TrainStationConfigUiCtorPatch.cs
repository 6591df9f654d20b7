/*
 * Harmony postfix on the seven-parameter TrainStationConfigurationUi constructor. Once the window
 * is built, it takes the station-root provider, UI context and station manager from the
 * constructor arguments by position. It then appends a departure-conditions tab made from them. A
 * missing argument or an exception is logged and leaves the window as built, without the tab.
 */
using System;
using EVVANOR.SmartTrainStation.Ui;
using HarmonyLib;
using Mafi;
using Mafi.Core.Trains;
using Mafi.Localization;
using Mafi.Unity;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Trains;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.UserInterface;
using Mafi.Core.Input;
using Mafi.Core.Prototypes;
using Mafi.Core.Syncers;

namespace EVVANOR.SmartTrainStation.Patches;

/// <summary>
/// Postfix patch for TrainStationConfigurationUi constructor.
/// Adds a new "Departure Conditions" tab to the station configuration window.
/// </summary>
[HarmonyPatch(typeof(TrainStationConfigurationUi), MethodType.Constructor)]
[HarmonyPatch(new Type[] {
    typeof(Func<Option<ITrainStationRootWithRules>>),
    typeof(UiContext),
    typeof(Func<Option<ITrainStationRootWithRules>>),
    typeof(TrainStationManager),
    typeof(IEntitySelectorController),
    typeof(ProtosDb),
    typeof(SyncerPrototypesIconsRenderer)
})]
internal static class TrainStationConfigUiCtorPatch {
    // __args holds the constructor arguments in declared order, so indices 0, 1 and 3 are the
    // first Func, the UiContext and the TrainStationManager from the patch's type list.
    internal static void Postfix(TrainStationConfigurationUi __instance, object[] __args) {
        try {
            Log.Info($"[EVVANOR.SmartTrainStation] UiPatch Postfix called, __args length: {__args?.Length ?? 0}");
            // At least four entries are needed because index 3 is read below.
            if (__args == null || __args.Length < 4) {
                Log.Warning("[EVVANOR.SmartTrainStation] UiPatch: __args is null or too short");
                return;
            }

            // The as casts give null instead of throwing on a type mismatch, and the null check
            // below then stops before any tab is built.
            var stationRootFn = __args[0] as Func<Option<ITrainStationRootWithRules>>;
            var context = __args[1] as UiContext;
            var stationManager = __args[3] as TrainStationManager;
            Log.Info($"[EVVANOR.SmartTrainStation] UiPatch: stationRootFn={(stationRootFn != null)}, context={(context != null)}, stationManager={(stationManager != null)}");

            if (stationRootFn == null || context == null || stationManager == null) {
                Log.Warning($"[EVVANOR.SmartTrainStation] UiPatch: some args are null, args[0] type={__args[0]?.GetType()?.FullName ?? "null"}, args[1] type={__args[1]?.GetType()?.FullName ?? "null"}, args[3] type={__args[3]?.GetType()?.FullName ?? "null"}");
                return;
            }

            // Passing the window's own root function lets the tab work on whichever station the
            // window shows at the time it is queried.
            var tab = new StationDepartConditionTab(stationRootFn, context, stationManager);
            Log.Info("[EVVANOR.SmartTrainStation] UiPatch: StationDepartConditionTab created, adding tab...");
            __instance.AddTab(
                ModTranslation.Loc("EVVANOR_SmartStation_DepartConditionsTab"),
                tab,
                "Assets/Unity/UserInterface/General/Export128.png");
            Log.Info("[EVVANOR.SmartTrainStation] UiPatch: Departure conditions tab added successfully");
        } catch (Exception e) {
            Log.Warning($"[EVVANOR.SmartTrainStation] Failed to add departure conditions tab: {e}");
        }
    }
}
