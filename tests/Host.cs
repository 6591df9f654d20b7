/*
 * Builds the objects the tests run against: one mod instance, four products of three kinds, a
 * prototype database with the mod's prototypes registered, and a ready station with its train.
 * Host's static fields are initialized in declaration order, so Db is built only after Mod and the
 * products it uses exist. Station reads its module prototypes from Host.Db, which is registered
 * with the trains add-on, so the electric module ids resolve.
 */
using EVVANOR.SmartTrainStation;
using EVVANOR.SmartTrainStation.Prototypes;
using Mafi;
using Mafi.Base.Prototypes.Trains;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Trains;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EVVANOR.SmartTrainStation.Tests;

/// <summary>The game's part: one mod instance for the whole run, its protos and a station.</summary>
internal static class Host {
    public static readonly SmartTrainStationMod Mod = new(new ModManifest("EVVANOR.SmartTrainStation"));
    public static readonly ProductProto Iron = Product("Iron", ProductKind.Unit);
    public static readonly ProductProto Copper = Product("Copper", ProductKind.Unit);
    public static readonly ProductProto Coal = Product("Coal", ProductKind.Loose);
    public static readonly ProductProto Water = Product("Water", ProductKind.Fluid);
    public static readonly ProtosDb Db = Register("COI-TrainsDlc");

    private static ProductProto Product(string name, ProductKind kind) =>
        new(new Proto.ID(name), name, kind, $"Assets/Products/{name}.png");

    /// <summary>
    /// Each call makes a new database holding the four products, then has the one shared mod
    /// register into it, with any add-ons listed after the mod. With no id, it gives a database
    /// without the trains add-on.
    /// </summary>
    public static ProtosDb Register(params string[] addOnIds) {
        var db = new ProtosDb();
        foreach (var product in new[] { Iron, Copper, Coal, Water }) db.Add(product);
        var mods = addOnIds.Select(id => (IMod)new AddOn(id)).Prepend(Mod).ToArray();
        Mod.RegisterPrototypes(new ProtoRegistrator(db, ImmutableArray.Create(mods)));
        return db;
    }

    /// <summary>
    /// An empty mod whose only content is its manifest id. ModuleTests shows that this id alone
    /// decides whether the electric tiers are registered.
    /// </summary>
    private sealed class AddOn : IMod {
        public AddOn(string id) { Manifest = new ModManifest(id); }
        public ModManifest Manifest { get; }
        public void RegisterPrototypes(ProtoRegistrator registrator) { }
    }
}

/// <summary>A station with a smart unit, a smart loose and a plain unit module, and a train that
/// has stood there long enough to leave.</summary>
internal sealed class Station {
    public readonly TrainStationRoot Root = new();
    /// <summary>
    /// SmartUnit uses the electric tier, which exists only because Host.Db was registered with the
    /// trains add-on.
    /// </summary>
    public readonly TrainStationModule SmartUnit = Module(Ids.TrainStationUnitSmartElectric);
    public readonly TrainStationModule SmartLoose = Module(Ids.TrainStationLooseSmart);
    public readonly TrainStationModule Plain;
    public readonly TrainStationManager Manager = new();
    public readonly Train Train;

    public Station() {
        var unit = Host.Db.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationUnitSmart);
        // Plain reuses the smart unit's track data and graphics, but takes its own id and a
        // capacity of 80.
        Plain = new TrainStationModule(new TrainStationModuleProto(new Proto.ID("TrainStationUnit"), "Unit module",
            ProductKind.Unit, 80.Quantity(), unit.TrackData, unit.Graphics));
        Manager.Add(new TrainStationGroup(Root, SmartUnit, SmartLoose, Plain));
        // The train stands at Root with an inactive duration of 1000, which DepartureTests treats
        // as long enough to leave; lowering it to 1 keeps the train.
        Train = new Train(new TrainsManager(Manager)) {
            CurrentStation = Option.Some<ITrainStationBase>(Root),
            StationInactiveDuration = new Duration(1000),
        };
    }

    private static TrainStationModule Module(Proto.ID id) => new(Host.Db.GetOrThrow<TrainStationModuleProto>(id));

    /// <summary>Assigns the product, sets the direction and stores the quantity, as the game does.</summary>
    public static void Fill(TrainStationModule module, ProductProto product, bool isForLoading, int quantity) {
        // Called with quantity 0, this gives an empty module that still has a product and a
        // direction, the state most smart-module tests start from.
        module.TryAssignProduct(product);
        module.SetLoadingUnloading(isForLoading, true);
        module.StoredQuantity = quantity.Quantity();
    }
}
