using EVVANOR.SmartTrainStation.Prototypes;
using HarmonyLib;
using Mafi;
using Mafi.Core.Mods;

namespace EVVANOR.SmartTrainStation;

/// <summary>
/// The mod class the game creates: it applies the Harmony patches and registers the prototypes.
/// </summary>
public sealed class SmartTrainStationMod : IMod {
    public SmartTrainStationMod(ModManifest manifest) {
        Manifest = manifest;
        new Harmony("EVVANOR.SmartTrainStation").PatchAll(typeof(SmartTrainStationMod).Assembly);
        Log.Info("[EVVANOR.SmartTrainStation] Harmony patches applied.");
    }

    public ModManifest Manifest { get; }

    public void RegisterPrototypes(ProtoRegistrator registrator) {
        registrator.RegisterData<SmartTrainStationData>();
    }
}
