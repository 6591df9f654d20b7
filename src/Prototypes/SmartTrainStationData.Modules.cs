/*
 * Registers smart station module protos. Three per-kind methods each pick the id for their
 * electric flag and a capacity, 80 for unit and 200 for loose and fluid, then pass them to one
 * shared builder. The builder derives the asset paths and display name from the product kind and
 * adds the proto to the registrator's database. Each call adds one proto, so both tiers of a kind
 * need two calls, one per flag value.
 */
using Mafi;
using Mafi.Base.Prototypes.Trains;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Trains;

namespace EVVANOR.SmartTrainStation.Prototypes;

/// <summary>
/// The three kinds of smart module, each in a plain and an electric tier.
/// </summary>
internal partial class SmartTrainStationData {
    private void RegisterSmartStationUnit(ProtoRegistrator registrator, TrainTrackTrajectoryData curveData,
        ImmutableArray<ToolbarEntryData> categories, bool electric) {
        // Unit modules get a smaller capacity, 80, than the 200 of the loose and fluid kinds.
        RegisterSmartStation(registrator, curveData, categories, electric,
            electric ? Ids.TrainStationUnitSmartElectric : Ids.TrainStationUnitSmart,
            ProductKind.Unit, 80.Quantity());
    }

    private void RegisterSmartStationLoose(ProtoRegistrator registrator, TrainTrackTrajectoryData curveData,
        ImmutableArray<ToolbarEntryData> categories, bool electric) {
        RegisterSmartStation(registrator, curveData, categories, electric,
            electric ? Ids.TrainStationLooseSmartElectric : Ids.TrainStationLooseSmart,
            ProductKind.Loose, 200.Quantity());
    }

    private void RegisterSmartStationFluid(ProtoRegistrator registrator, TrainTrackTrajectoryData curveData,
        ImmutableArray<ToolbarEntryData> categories, bool electric) {
        RegisterSmartStation(registrator, curveData, categories, electric,
            electric ? Ids.TrainStationFluidSmartElectric : Ids.TrainStationFluidSmart,
            ProductKind.Fluid, 200.Quantity());
    }

    /// <summary>
    /// Adds one module proto; its prefab and icon are named after its kind, e.g.
    /// "TrainStationSmartUnit.png".
    /// </summary>
    private void RegisterSmartStation(ProtoRegistrator registrator, TrainTrackTrajectoryData curveData,
        ImmutableArray<ToolbarEntryData> categories, bool electric, Proto.ID id, ProductKind kind,
        Quantity capacity) {
        // Taken from the enum's name, so ProductKind.Loose gives "TrainStationSmartLoose" for both
        // the prefab and the icon path.
        string assetName = "TrainStationSmart" + kind;
        var gfx = CreateStationGfx(
            $"Assets/Base/Trains/Stations/{assetName}.prefab",
            "Assets/Base/Trains/Stations/SignIn.mat",
            "Assets/Base/Trains/Stations/SignOut.mat",
            $"Assets/Unity/Generated/Icons/LayoutEntity/{assetName}.png",
            "",
            categories, true, true, true, true,
            default, default,
            electrified: electric);
        // The kind is lower-cased into the text, so an electric fluid module is named "Electric
        // smart fluid station module".
        string name = (electric ? "Electric smart " : "Smart ") + kind.ToString().ToLowerInvariant() + " station module";
        registrator.PrototypesDb.Add(new TrainStationModuleProto(id, name, kind, capacity, curveData, gfx));
    }
}
