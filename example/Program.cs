// Plays the game's part: loads the mod, builds a station with a train at it and drives each job.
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
using Mafi.Unity;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.Ui.Trains;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

// Every proto lives in this one database: the products made here and the modules the mod
// registers. It later feeds the registrator, the module lookups and the UI context.
var db = new ProtosDb();
// Uses the name as both id and display name and derives the icon path from it, so "Iron" gets
// Assets/Products/Iron.png. The product is added to db before it is returned.
ProductProto Product(string name, ProductKind kind) {
    var product = new ProductProto(new Proto.ID(name), name, kind, $"Assets/Products/{name}.png");
    db.Add(product);
    return product;
}
// Two products of each kind. Sand and Oil are only put in the database and are never referenced
// again here.
var iron = Product("Iron", ProductKind.Unit);
var copper = Product("Copper", ProductKind.Unit);
var coal = Product("Coal", ProductKind.Loose);
Product("Sand", ProductKind.Loose);
var water = Product("Water", ProductKind.Fluid);
Product("Oil", ProductKind.Fluid);

// The constructor already applies the mod's Harmony patches, so they are in place before any call
// below.
var mod = new SmartTrainStationMod(new ModManifest("EVVANOR.SmartTrainStation"));
// Besides the mod itself, the registrator's AllMods holds an entry with the trains add-on id.
mod.RegisterPrototypes(new ProtoRegistrator(db, ImmutableArray.Create<IMod>(mod, new AddOn("COI-TrainsDlc"))));
Console.WriteLine("== Registered modules");
// ProtosDb keeps insertion order, so the modules print in the order the mod registered them.
// NextTier stays null unless SetNextTier linked a proto, which prints "none".
foreach (var proto in db.All<TrainStationModuleProto>()) {
    Console.WriteLine($"{proto.Id}: {proto.Name}, {proto.Kind}, capacity {proto.Capacity}, "
        + $"icon {proto.Graphics.IconPath.Value}, next tier {proto.NextTier?.Id.ToString() ?? "none"}");
}

// One station: iron is unloaded, coal loaded.
var root = new TrainStationRoot();
// The bool is the rule's IsForLoading, so false makes iron an unloading rule and true makes coal a
// loading one.
root.ArrivalRules.Add(iron, new TrainStationArrivalRule(iron, false));
root.ArrivalRules.Add(coal, new TrainStationArrivalRule(coal, true));
// GetOrThrow throws if the mod did not register a module proto under this id.
var unitProto = db.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationUnitSmart);
var smartUnit = new TrainStationModule(unitProto);
var smartLoose = new TrainStationModule(db.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationLooseSmart));
var smartFluid = new TrainStationModule(db.GetOrThrow<TrainStationModuleProto>(Ids.TrainStationFluidSmartElectric));
// This module's proto is built here and never added to db. It reuses the smart unit's track and
// graphics and has the same capacity of 80, so the only difference is its id.
var plain = new TrainStationModule(new TrainStationModuleProto(new Proto.ID("TrainStationUnit"), "Unit station module",
    ProductKind.Unit, 80.Quantity(), unitProto.TrackData, unitProto.Graphics));
var stationManager = new TrainStationManager();
// The manager maps each of the five entities, the root and four modules, to this one group.
stationManager.Add(new TrainStationGroup(root, smartUnit, smartLoose, smartFluid, plain));
// 100 ticks is past the 60-tick Train.MIN_INACTIVE_DURATION, so the inactivity check alone lets
// the train leave.
var train = new Train(new TrainsManager(stationManager)) {
    CurrentStation = Option.Some<ITrainStationBase>(root),
    StationInactiveDuration = new Duration(100),
};
void Verdict(string when) => Console.WriteLine(
    $"{when}: train inactive {train.StationInactiveDuration}, may depart: {train.DepartConditionsMet()}");

Console.WriteLine("== Auto-receive");
// Copper is a Unit product, so the empty unit module accepts it. Set to loading, the module then
// matches neither the product nor the direction of the root's iron rule.
smartUnit.TryAssignProduct(copper);
smartUnit.SetLoadingUnloading(true, true);
Console.WriteLine($"Empty smart module with stale {smartUnit.StoredProduct.Value.Id}, loading: {smartUnit.IsForLoading}");
// fromPort is false, the train side. Reading the assignment and direction again after the call
// shows whether the call changed them.
Console.WriteLine($"CanReceive(Iron) from the train: {smartUnit.CanReceive(iron, false)}, "
    + $"assigned {smartUnit.StoredProduct.Value.Id}, loading: {smartUnit.IsForLoading}");
// Water is a fluid, which the unit proto's IsProductSupported rejects.
Console.WriteLine($"CanReceive(Water) from the train: {smartUnit.CanReceive(water, false)}");
// Set directly, as the host does while a wagon empties into the module.
smartUnit.StoredQuantity = 40.Quantity();
Console.WriteLine($"Smart module received {smartUnit.StoredQuantity} Iron");

Console.WriteLine("== Train held while an unloading smart module holds cargo");
// The two verdicts differ only in the stored quantity, 40 and then 0.
Verdict("Smart module holds 40 Iron");
smartUnit.StoredQuantity = 0.Quantity();
Verdict("Smart module empty");

Console.WriteLine("== Auto-clear");
// ShouldConnectToWagon marks a transfer as under way. SimUpdate runs once during the transfer and
// once after it.
smartUnit.ShouldConnectToWagon = true;
smartUnit.SimUpdate();
// ValueOrNull is used because Value throws once the assignment has been cleared.
Console.WriteLine($"Still connected to a wagon: assigned {smartUnit.StoredProduct.ValueOrNull?.Id.ToString() ?? "none"}");
smartUnit.ShouldConnectToWagon = false;
smartUnit.SimUpdate();
Console.WriteLine($"Transfer done: assigned {smartUnit.StoredProduct.ValueOrNull?.Id.ToString() ?? "none"}");

Console.WriteLine("== Demand loading");
smartLoose.TryAssignProduct(coal);
// Both modules are set to loading, the only case in which GetProductProto hands back a module's
// StoredProduct rather than None.
smartLoose.SetLoadingUnloading(true, true);
plain.TryAssignProduct(copper);
plain.SetLoadingUnloading(true, true);
Console.WriteLine($"Smart loading module asks for: {TrainStationGroup.GetProductProto(smartLoose).ValueOrNull?.Id.ToString() ?? "any product in demand"}");
// Uses Value, which throws if the plain module gives None.
Console.WriteLine($"Plain loading module asks for: {TrainStationGroup.GetProductProto(plain).Value.Id}");

Console.WriteLine("== Departure conditions tab");
// The same root is passed twice to the window, and the tab below is read with Single, which throws
// unless there is exactly one tab.
Func<Option<ITrainStationRootWithRules>> rootFn = () => Option.Some<ITrainStationRootWithRules>(root);
var window = new TrainStationConfigurationUi(rootFn, new UiContext(db), rootFn, stationManager, null!, db, null!);
var tab = window.Tabs.Single();
Console.WriteLine($"Tab \"{tab.Title}\" with icon {tab.IconPath}");
// SyncUpdate refreshes the tab before the one ScrollColumn is read. Each child is either a Label,
// the no-conditions text, or a condition row. A row's child 0 is the product icon, printed by file
// name without extension, child 1 is the threshold label and child 4 the toggle, read as enabled
// when its icon path ends with Checkmark128.png.
void Show(string step) {
    window.SyncUpdate();
    var list = tab.Content.All<ScrollColumn>().Single().Children;
    Console.WriteLine($"{step}: " + string.Join("; ", list.Select(e => e is Label label ? label.Text
        : $"{Path.GetFileNameWithoutExtension(((Icon)e.Children[0]).Path)}, threshold {((Label)e.Children[1]).Text}, "
        + $"enabled {((ButtonIcon)e.Children[4]).Icon.Path.EndsWith("Checkmark128.png")}")));
}
// Clicks child number button of the first row only. The steps use 2 to lower, 3 to raise, 4 to
// toggle and 5 to remove.
void Press(int button) => ((Button)tab.Content.All<ScrollColumn>().Single().Children[0].Children[button]).Click();
Show("Opened");
Verdict("No condition");
// Clicking the single add button opens the product picker, whose option buttons are collected
// next.
tab.Content.All<ButtonIconText>().Single().Click();
var options = tab.Content.All<ProtoPickerOptionButton>().ToList();
Console.WriteLine("Add condition offers: " + string.Join(", ", options.Select(o => o.Proto.Id)));
options.Single(o => o.Proto == coal).Click();
Show("Coal picked");
// With the coal rule, ComputeStorageTotals adds up only smartLoose, the sole coal module, giving
// 50 out of 200.
smartLoose.StoredQuantity = 50.Quantity();
Verdict("50 Coal stored");
Press(3);
Show("Raised");
Press(2);
Show("Lowered");
// 150 is checked after the threshold has been raised and then lowered. The amount goes back to 50
// so the disabled condition is tested against the same amount as before.
smartLoose.StoredQuantity = 150.Quantity();
Verdict("150 Coal stored");
smartLoose.StoredQuantity = 50.Quantity();
Press(4);
Show("Disabled");
Verdict("50 Coal stored, condition disabled");
Press(5);
Show("Removed");

/// <summary>The trains add-on as the game lists it among the loaded mods.</summary>
sealed class AddOn : IMod {
    /// <summary>
    /// Registers nothing, so it acts only as an entry, by its manifest id, in the registrator's
    /// AllMods.
    /// </summary>
    public AddOn(string id) { Manifest = new ModManifest(id); }
    public ModManifest Manifest { get; }
    public void RegisterPrototypes(ProtoRegistrator registrator) { }
}
