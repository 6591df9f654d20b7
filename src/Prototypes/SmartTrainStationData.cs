/*
 * Registers the smart train station module prototypes during mod data registration. One straight
 * track trajectory is built first and shared by the module registrations. Unit, loose and fluid
 * modules are then always registered. When a trains DLC mod is among the loaded mods, electric
 * variants are registered too, and each base module is linked to its electric counterpart as the
 * next upgrade tier. The electric registrations must come before that linking because it looks
 * each prototype up with GetOrThrow. CreateStationGfx builds the graphics description and swaps in
 * an electric icon path for electrified modules.
 */
using System.IO;
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Trains;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Trains;
using Mafi.Core.Trains.Animations;
using Mafi.Curves;

namespace EVVANOR.SmartTrainStation.Prototypes;

/// <summary>
/// Registers prototype data for smart train station modules
/// at game content registration time (before prototypes are finalized).
/// </summary>
internal partial class SmartTrainStationData : IModData {
    public void RegisterData(ProtoRegistrator registrator) {
        // Create a straight railroad segment for station tracks
        const int STATION_ID = 0;
        // All four control points lie on y = 0, so the curve is a straight segment running from x
        // = 0 to x = 5.
        var curve = new CubicBezierCurve2f(ImmutableArray.Create(
            new Vector2f(Fix32.Zero, Fix32.Zero),
            new Vector2f(2, 0),
            new Vector2f(3, 0),
            new Vector2f(5, 0)));

        bool isComputationSync = false;
        var layoutParser = registrator.LayoutParser;
        // This (0, -2) tile offset is passed as the offset argument of TryCreateFromCurve below.
        var offset = new RelTile2f(0, -2);

        // If the trajectory cannot be built, the error is logged and the method returns before any
        // module, vanilla or electric, is registered.
        if (!TrainTrackTrajectoryData.TryCreateFromCurve(
                STATION_ID, curve, isComputationSync,
                layoutParser.SomeOption(),
                out var curveData, out var trackLayout, out var failureMessage,
                default(ThicknessTilesF),
                default(ThicknessTilesF),
                default(TrainTrackGradeFactor),
                default(TrainTrackGradeFactor),
                null,
                null,
                offset,
                default(RelTile2f),
                null,
                false,
                default(RelTile1f),
                false,
                false)) {
            Log.Error("[EVVANOR.SmartTrainStation] Failed to create railroad segment: " + failureMessage);
            return;
        }

        // The same toolbar category array is handed to every module registration below.
        var categories = registrator.GetCategoryToArray(
            Mafi.Base.Ids.ToolbarCategories.Trains_Structures,
            false,
            115);

        // Detect if TrainsDlc is available
        bool hasTrainsDlc = registrator.AllMods.Any(m =>
            m.Manifest.Id == "COI-TrainsDlc" || m.Manifest.Id == "Mafi.TrainsDlc");

        // Always register the vanilla modules
        RegisterSmartStationUnit(registrator, curveData, categories, false);
        RegisterSmartStationLoose(registrator, curveData, categories, false);
        RegisterSmartStationFluid(registrator, curveData, categories, false);

        Log.Info("[EVVANOR.SmartTrainStation] Checking for TrainsDlc: " + hasTrainsDlc);

        // The DLC check matches either of two manifest Ids. When neither is loaded, only the three
        // non-electric modules exist and no upgrade tiers are set.
        if (hasTrainsDlc) {
            // Register electric upgrade modules
            RegisterSmartStationUnit(registrator, curveData, categories, true);
            RegisterSmartStationLoose(registrator, curveData, categories, true);
            RegisterSmartStationFluid(registrator, curveData, categories, true);

            // Set up upgrade tier relationships
            SetUpgradeRelationships(registrator);

            Log.Info("[EVVANOR.SmartTrainStation] Electric smart station modules registered successfully (requires COI-TrainsDlc).");
        }

        Log.Info("[EVVANOR.SmartTrainStation] All smart station modules registered successfully.");
    }

    /// <summary>
    /// Links each of the three base smart modules to its electric version as the next tier.
    /// GetOrThrow throws if any of the six prototypes is not registered, so this runs only in the
    /// DLC branch, after the electric registrations.
    /// </summary>
    private void SetUpgradeRelationships(ProtoRegistrator registrator) {
        ProtosDb protoDb = registrator.PrototypesDb;

        var smartUnit = protoDb.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationUnitSmart);
        var smartUnitElectric = protoDb.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationUnitSmartElectric);
        smartUnit.SetNextTier(smartUnitElectric);

        var smartLoose = protoDb.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationLooseSmart);
        var smartLooseElectric = protoDb.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationLooseSmartElectric);
        smartLoose.SetNextTier(smartLooseElectric);

        var smartFluid = protoDb.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationFluidSmart);
        var smartFluidElectric = protoDb.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationFluidSmartElectric);
        smartFluid.SetNextTier(smartFluidElectric);
    }

    private TrainStationModuleProto.Gfx CreateStationGfx(
        string prefabPath, string signInMaterialPath, string signOutMaterialPath, string iconPath,
        string animationProtoSwap,
        ImmutableArray<ToolbarEntryData> categories, bool useSemiInstancedRendering,
        bool animateLoadUnload, bool animateConnectBeforeLoad, bool animateConnectBeforeUnload,
        ImmutableArray<ParticlesParams> particlesLoading, ImmutableArray<ParticlesParams> particlesUnloading,
        ImmutableArray<string> instancedRenderingExcludedObjects = default,
        bool electrified = false) {
        // When no exclusion list is given, the object named "sign" is left out of instanced
        // rendering, the same name passed as the sign object below.
        if (instancedRenderingExcludedObjects.IsEmpty) {
            instancedRenderingExcludedObjects = ImmutableArray.Create("sign");
        }

        // Use _ELEC suffixed icon path for electric modules
        string finalIconPath = iconPath;
        // Only the file name and extension of the given icon survive. For example,
        // Icons/StationX.png becomes
        // Assets/Dlcs/TrainsDlc/Generated/Icons/LayoutEntity/StationX_ELEC.png, with the original
        // directory dropped.
        if (electrified) {
            string baseName = Path.GetFileNameWithoutExtension(iconPath);
            string ext = Path.GetExtension(iconPath);
            finalIconPath = $"Assets/Dlcs/TrainsDlc/Generated/Icons/LayoutEntity/{baseName}_ELEC{ext}";
        }

        return new TrainStationModuleProto.Gfx(
            TrainTracksData.TRACK_RAIL_ONLY_PREFABS,
            Option.Some("sign"),
            0.35f,
            signInMaterialPath,
            signOutMaterialPath,
            categories,
            particlesLoading,
            particlesUnloading,
            default(TrainTrackTiesGfx),
            prefabPath,
            Option.Some(finalIconPath),
            false,
            useSemiInstancedRendering,
            animateLoadUnload,
            animateConnectBeforeLoad,
            animateConnectBeforeUnload,
            animationProtoSwap,
            instancedRenderingExcludedObjects);
    }
}
