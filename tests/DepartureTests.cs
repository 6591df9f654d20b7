/*
 * Checks the mod's departure conditions, both in the train's departure check and in the station
 * window's tab. The simulation tests build a Station from Host, add arrival rules and module
 * contents, set conditions through StationDepartConditionManager and then ask the train whether it
 * may leave. The window tests open TrainStationConfigurationUi, expect exactly one tab, and drive
 * it as a player would: Pick opens the product picker, and Press clicks a button in the first
 * condition row. Every click is followed by SyncUpdate, so the observers rebuild the list before
 * it is read.
 */
using Mafi;
using Mafi.Core.Trains;
using Mafi.Unity;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.Ui.Trains;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Xunit;

namespace EVVANOR.SmartTrainStation.Tests;

public class DepartureTests {
    [Fact]
    public void EnabledConditionHoldsTheTrainUntilMet() {
        var station = new Station();
        // With no condition set, the train's own answer holds, because Station gives it an
        // inactive duration of 1000.
        Assert.True(station.Train.DepartConditionsMet());
        station.Root.ArrivalRules.Add(Host.Coal, new TrainStationArrivalRule(Host.Coal, true));
        station.Root.ArrivalRules.Add(Host.Iron, new TrainStationArrivalRule(Host.Iron, false));
        Station.Fill(station.SmartLoose, Host.Coal, true, 50);
        Station.Fill(station.Plain, Host.Iron, false, 50);

        // Water has a condition, but no module holds water. The train still leaves once coal
        // reaches 100, so that condition does not hold it.
        StationDepartConditionManager.SetCondition(station.Root, Host.Water, 100.Quantity(), true);
        StationDepartConditionManager.SetCondition(station.Root, Host.Coal, 100.Quantity(), true);
        Assert.False(station.Train.DepartConditionsMet());
        station.SmartLoose.StoredQuantity = 100.Quantity();
        Assert.True(station.Train.DepartConditionsMet());

        // Iron is unloading, and the plain module still stores 50, which is more than 40. The
        // train waits until the condition is disabled in place through GetCondition.
        StationDepartConditionManager.SetCondition(station.Root, Host.Iron, 40.Quantity(), false);
        Assert.False(station.Train.DepartConditionsMet());
        StationDepartConditionManager.GetCondition(station.Root, Host.Iron).Value.IsEnabled = false;
        Assert.True(station.Train.DepartConditionsMet());

        // Met conditions do not override the train's own check: a short inactive duration still
        // keeps it.
        station.Train.StationInactiveDuration = new Duration(1);
        Assert.False(station.Train.DepartConditionsMet());
    }

    [Fact]
    public void ConditionIsMetByStoredTotalOrFreeRoomCappedAtCapacity() {
        // For loading, IsMet takes the stored quantity, then the capacity. 99 of 200 falls short
        // of 100, yet 80 of 80 counts, because a full module cannot reach a threshold above its
        // capacity.
        var loading = new StationDepartCondition(Host.Coal, 100.Quantity(), true);
        Assert.False(loading.IsMet(99.Quantity(), 200.Quantity()));
        Assert.True(loading.IsMet(100.Quantity(), 200.Quantity()));
        Assert.True(loading.IsMet(80.Quantity(), 80.Quantity()));

        // For unloading, the free room is compared. 200 - 101 = 99 falls short, 200 - 100 = 100
        // meets it, and an empty module of 80 meets it because its free room is its whole
        // capacity.
        var unloading = new StationDepartCondition(Host.Coal, 100.Quantity(), false);
        Assert.False(unloading.IsMet(101.Quantity(), 200.Quantity()));
        Assert.True(unloading.IsMet(100.Quantity(), 200.Quantity()));
        Assert.True(unloading.IsMet(0.Quantity(), 80.Quantity()));
    }

    [Fact]
    public void TabAddsEditsAndRemovesConditions() {
        var station = new Station();
        station.Root.ArrivalRules.Add(Host.Iron, new TrainStationArrivalRule(Host.Iron, false));
        station.Root.ArrivalRules.Add(Host.Coal, new TrainStationArrivalRule(Host.Coal, true));
        // The window's root function captures shown, so reassigning it below switches the station
        // the tab displays on the next sync.
        ITrainStationRootWithRules? shown = station.Root;
        var (window, tab) = Open(station, () => shown);
        Assert.Equal("Departure conditions", window.Tabs.Single().Title.Value);
        Assert.Equal("Assets/Unity/UserInterface/General/Export128.png", window.Tabs.Single().IconPath);
        Assert.Equal("No departure conditions", Assert.IsType<Label>(List(window).Single()).Text);

        // The picker offers the arrival-rule products in rule order. A new condition starts at 100
        // and takes the direction of its product's arrival rule, here unloading for Iron.
        Assert.Equal(new[] { Host.Iron, Host.Coal }, Pick(window, Host.Iron));
        Assert.Equal("100", Threshold(window));
        Assert.False(StationDepartConditionManager.GetCondition(station.Root, Host.Iron).Value.IsForLoading);

        // Buttons of a row by index: 2 lowers and 3 raises the threshold by 10, 4 toggles the
        // condition, and 5 removes it. Child 1 is the threshold label.
        Press(window, 3);
        Assert.Equal("110", Threshold(window));
        // A station with no conditions shows the empty label, and switching back restores the row.
        shown = new Station().Root;
        window.SyncUpdate();
        Assert.Equal("No departure conditions", Assert.IsType<Label>(List(window).Single()).Text);
        shown = station.Root;
        window.SyncUpdate();
        Press(window, 4);
        // The icon is read again after a further sync to show that the disabled look survives a
        // rebuild.
        Assert.EndsWith("Close128.png", ((ButtonIcon)List(window)[0].Children[4]).Icon.Path);
        window.SyncUpdate();
        Assert.EndsWith("Close128.png", ((ButtonIcon)List(window)[0].Children[4]).Icon.Path);
        Assert.False(StationDepartConditionManager.GetCondition(station.Root, Host.Iron).Value.IsEnabled);

        Press(window, 5);
        Assert.Equal("No departure conditions", Assert.IsType<Label>(List(window).Single()).Text);
        Assert.False(StationDepartConditionManager.HasAnyCondition(station.Root));

        // A root function that gives no station yields the same empty label.
        var (noStation, _) = Open(station, () => null);
        Assert.Equal("No departure conditions", Assert.IsType<Label>(List(noStation).Single()).Text);
    }

    [Fact]
    public void PickerFallsBackToAllProductsAndThresholdStopsAtOne() {
        var station = new Station();
        station.Root.ArrivalRules.Add(Host.Iron, new TrainStationArrivalRule(Host.Iron, false));
        StationDepartConditionManager.SetCondition(station.Root, Host.Iron, 25.Quantity(), false);
        var (window, _) = Open(station, () => station.Root);

        // Iron, the only arrival-rule product, already has a condition, so the picker offers the
        // other products in the order Host adds them. Water has no rule and is set to loading.
        Assert.Equal(new[] { Host.Copper, Host.Coal, Host.Water }, Pick(window, Host.Water));
        Assert.True(StationDepartConditionManager.GetCondition(station.Root, Host.Water).Value.IsForLoading);
        // Row 0 is still Iron: 25 lowered by 10 gives 15.
        Press(window, 2);
        Assert.Equal("15", Threshold(window));
        // From 5, a step of 10 would go below one, so the threshold stops at 1.
        StationDepartConditionManager.SetCondition(station.Root, Host.Iron, 5.Quantity(), false);
        window.SyncUpdate();
        Press(window, 2);
        Assert.Equal("1", Threshold(window));
    }

    private static (TrainStationConfigurationUi, UiComponent) Open(Station station, Func<ITrainStationRootWithRules?> root) {
        // A null station becomes the default option, which the tab shows as no conditions.
        Func<Option<ITrainStationRootWithRules>> rootFn = () => root() is { } shown ? Option.Some(shown) : default;
        var window = new TrainStationConfigurationUi(rootFn, new UiContext(Host.Db), rootFn, station.Manager, null!, Host.Db, null!);
        // The first sync runs the observers once, so the tab has built its list before the test
        // reads it; Single fails unless the window has exactly one tab.
        window.SyncUpdate();
        return (window, window.Tabs.Single().Content);
    }

    /// <summary>
    /// The condition list is the window's only ScrollColumn. Its children are either the single
    /// empty label or one row per condition.
    /// </summary>
    private static IReadOnlyList<UiComponent> List(UiComponent window) => window.All<ScrollColumn>().Single().Children;

    /// <summary>Opens the picker, picks the product and returns what was offered.</summary>
    private static object[] Pick(UiComponent window, object product) {
        window.All<ButtonIconText>().Single().Click();
        // The options are collected before the click, because selecting one removes the popup, and
        // the options with it, from the tree.
        var options = window.All<ProtoPickerOptionButton>().ToList();
        options.Single(o => o.Proto == product).Click();
        window.SyncUpdate();
        return options.Select(o => (object)o.Proto).ToArray();
    }

    /// <summary>Presses a button of the first row and syncs.</summary>
    private static void Press(UiComponent window, int button) {
        ((Button)List(window)[0].Children[button]).Click();
        window.SyncUpdate();
    }

    /// <summary>
    /// Child 1 of the first row is the threshold label, whose text is the number alone.
    /// </summary>
    private static string Threshold(UiComponent window) => ((Label)List(window)[0].Children[1]).Text;
}
