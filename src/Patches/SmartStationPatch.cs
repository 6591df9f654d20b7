using System;
using System.Collections.Generic;
using HarmonyLib;
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Trains;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Products;
using Mafi.Core.Trains;

namespace EVVANOR.SmartTrainStation.Patches;

/// <summary>
/// Harmony patches on TrainStationModule for smart station behavior:
/// - Allows empty modules to automatically receive products pushed from the train
/// - Clears a module's assigned product once it is empty
/// - Makes GetProductProto return no product for smart modules so loading follows demand
/// </summary>
internal static class SmartStationPatch {
    /// <summary>Smart station module IDs that receive the auto-fill and pull behavior.</summary>
    private static readonly HashSet<string> SMART_STATION_IDS = new HashSet<string> {
        "CiPP-SmartStation-Unit.proto",
        "CiPP-SmartStation-UnitElectric.proto",
        "CiPP-SmartStation-Loose.proto",
        "CiPP-SmartStation-LooseElectric.proto",
        "CiPP-SmartStation-Fluid.proto",
        "CiPP-SmartStation-FluidElectric.proto"
    };

    /// <summary>
    /// Matched by proto id text, so a module counts as smart only when its id is one of the six
    /// listed.
    /// </summary>
    private static bool IsSmartStation(TrainStationModule instance) {
        return SMART_STATION_IDS.Contains(instance.Prototype.Id.ToString());
    }

    /// <summary>
    /// Checks if the given module is a smart station module.
    /// </summary>
    internal static bool IsSmartStationModule(TrainStationModule module) {
        return IsSmartStation(module);
    }
    /// <summary>
    /// Patch for TrainStationModule.CanReceive (virtual method).
    ///
    /// Smart behavior: an empty module accepts any product it supports.
    /// Any stale assignment is cleared and the incoming product is
    /// assigned automatically.
    /// </summary>
    [HarmonyPatch(typeof(TrainStationModule), "CanReceive", new Type[] { typeof(ProductProto), typeof(bool) })]
    internal static class CanReceivePatch {
        internal static void Postfix(
            TrainStationModule __instance,
            ProductProto product,
            bool fromPort,
            ref bool __result) {
            // Acts only where the base check refused; deliveries from a port are never widened.
            if (!IsSmartStation(__instance)) return;
            if (__result) return; // Already accepts
            if (fromPort) return;

            // Smart module accepts when:
            // 1. Module is empty (can receive incoming products)
            // 2. Module supports the incoming product
            if (__instance.IsEmpty && __instance.Prototype.IsProductSupported(product)) {
                // Clear any stale assignment from a previous station
                if (__instance.StoredProduct.HasValue) {
                    // Must clear before assigning, since an empty module may still carry the
                    // product it had last.
                    __instance.ClearAssignedProduct();
                }

                // Auto-assign the incoming product
                __result = __instance.TryAssignProduct(product);

                // A module in loading mode is switched out of it so it can receive
                if (__result && __instance.IsForLoading) {
                    // Without this switch an assigned loading module would pull the product back
                    // instead of taking it in.
                    __instance.SetLoadingUnloading(false, true);
                }
            }
        }
    }

    /// <summary>
    /// Patch for TrainStationModule.SimUpdate.
    ///
    /// Smart behavior: once a module with an assigned product is empty and
    /// no longer needs to connect to a wagon, clear the assignment so it's
    /// ready for new products.
    /// </summary>
    [HarmonyPatch(typeof(TrainStationModule), nameof(TrainStationModule.SimUpdate))]
    internal static class SimUpdatePatch {
        internal static void Postfix(TrainStationModule __instance) {
            if (!IsSmartStation(__instance)) return;
            // A module that still needs a wagon connection keeps its product until the transfer is
            // done.
            if (!__instance.StoredProduct.HasValue) return;
            if (!__instance.IsEmpty) return;
            if (__instance.ShouldConnectToWagon) return;

            // The module has no stored product left.
            // Clear the assignment so it's ready for the next cycle.
            __instance.ClearAssignedProduct();
        }
    }

    /// <summary>
    /// Patch for TrainStationGroup.GetProductProto(ITrainStationBase) (STATIC method).
    ///
    /// Vanilla: loading module returns its assigned product.
    ///
    /// Smart behavior: any smart station module returns None, forcing the train
    /// to fall through to the dynamic demand-based loading path (GetCapacityForProductInCargo
    /// → PullProducts with actual free capacity on the wagon).
    /// </summary>
    [HarmonyPatch(typeof(TrainStationGroup), nameof(TrainStationGroup.GetProductProto),
        new Type[] { typeof(ITrainStationBase) })]
    internal static class GetProductProtoPatch {
        // Smart modules skip the original so no fixed product is reported for them; every other
        // station runs the original unchanged.
        internal static bool Prefix(
            ITrainStationBase station,
            ref Option<ProductProto> __result) {
            if (station is TrainStationModule m && IsSmartStation(m)) {
                __result = Option<ProductProto>.None;
                return false; // Skip original
            }
            return true;
        }
    }
}
