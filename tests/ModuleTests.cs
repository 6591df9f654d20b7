/*
 * Checks the mod's smart station modules. It covers which module prototypes are registered with
 * and without the trains add-on, and how a smart module picks, keeps, clears and reports cargo
 * compared with a plain one. Each test except the theory builds a fresh Station from Host and
 * fills its modules through Station.Fill before asking the module, the group or the train.
 */
using EVVANOR.SmartTrainStation.Prototypes;
using Mafi;
using Mafi.Base.Prototypes.Trains;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Trains;
using Xunit;

namespace EVVANOR.SmartTrainStation.Tests;

public class ModuleTests {
    [Theory]
    [InlineData(null)]
    [InlineData("COI-TrainsDlc")]
    [InlineData("Mafi.TrainsDlc")]
    public void RegistersSmartModulesAndElectricTiersWithTheAddOn(string? addOnId) {
        // Both add-on ids count as the trains add-on. With either one, three electric tiers join
        // the three smart modules.
        var db = addOnId == null ? Host.Register() : Host.Register(addOnId);
        // Only station module prototypes are counted, so Host's products do not change the
        // expected 3 or 6.
        var protos = db.All<TrainStationModuleProto>().ToList();

        var plainIds = new[] { Ids.TrainStationUnitSmart, Ids.TrainStationLooseSmart, Ids.TrainStationFluidSmart };
        var electricIds = new[] { Ids.TrainStationUnitSmartElectric, Ids.TrainStationLooseSmartElectric, Ids.TrainStationFluidSmartElectric };
        var kinds = new[] { ProductKind.Unit, ProductKind.Loose, ProductKind.Fluid };
        Assert.Equal(addOnId == null ? 3 : 6, protos.Count);
        for (int i = 0; i < 3; i++) {
            var proto = db.GetOrThrow<TrainStationModuleProto>(plainIds[i]);
            Assert.Equal(kinds[i], proto.Kind);
            Assert.Equal($"Assets/Unity/Generated/Icons/LayoutEntity/TrainStationSmart{kinds[i]}.png", proto.Graphics.IconPath.Value);
            Assert.Equal(new ToolbarEntryData(Mafi.Base.Ids.ToolbarCategories.Trains_Structures, 115), proto.Graphics.Categories[0]);
            if (addOnId == null) {
                Assert.Null(proto.NextTier);
                continue;
            }
            var electric = db.GetOrThrow<TrainStationModuleProto>(electricIds[i]);
            Assert.Same(electric, proto.NextTier);
            Assert.Equal(kinds[i], electric.Kind);
            Assert.Equal($"Assets/Dlcs/TrainsDlc/Generated/Icons/LayoutEntity/TrainStationSmart{kinds[i]}_ELEC.png", electric.Graphics.IconPath.Value);
        }
    }

    [Fact]
    public void EmptySmartModuleReceivesAnyProductOfItsKind() {
        var station = new Station();
        Station.Fill(station.SmartUnit, Host.Copper, true, 0);

        // A smart unit module that holds nothing takes any unit product. Asking for Iron as
        // unloading switches its product to Iron and its direction to unloading, even though it
        // was set to Copper and loading.
        Assert.True(station.SmartUnit.CanReceive(Host.Iron, false));
        Assert.Same(Host.Iron, station.SmartUnit.StoredProduct.Value);
        Assert.False(station.SmartUnit.IsForLoading);
    }

    [Fact]
    public void ReceiveKeepsTheBaseAnswerOutsideTheSmartCase() {
        var station = new Station();
        Station.Fill(station.SmartUnit, Host.Copper, true, 0);
        // Each case falls outside the smart path: a loading request, a product of another kind,
        // and a module that still holds 5, which also keeps Copper.
        Assert.False(station.SmartUnit.CanReceive(Host.Iron, true));
        Assert.False(station.SmartUnit.CanReceive(Host.Coal, false));
        station.SmartUnit.StoredQuantity = 5.Quantity();
        Assert.False(station.SmartUnit.CanReceive(Host.Iron, false));
        Assert.Same(Host.Copper, station.SmartUnit.StoredProduct.Value);

        Station.Fill(station.Plain, Host.Copper, false, 0);
        // The plain module never switches its product.
        Assert.False(station.Plain.CanReceive(Host.Iron, false));
    }

    [Fact]
    public void EmptySmartModuleIsClearedOnceNoWagonIsConnected() {
        var station = new Station();
        Station.Fill(station.SmartUnit, Host.Iron, false, 0);
        Station.Fill(station.Plain, Host.Iron, false, 0);

        // While a wagon should connect, the empty smart module keeps its product. Once none
        // should, its next SimUpdate clears it, while the plain module keeps Iron.
        station.SmartUnit.ShouldConnectToWagon = true;
        station.SmartUnit.SimUpdate();
        Assert.True(station.SmartUnit.StoredProduct.HasValue);

        station.SmartUnit.ShouldConnectToWagon = false;
        station.SmartUnit.SimUpdate();
        station.Plain.SimUpdate();
        Assert.True(station.SmartUnit.StoredProduct.IsNone);
        Assert.True(station.Plain.StoredProduct.HasValue);
    }

    [Fact]
    public void SmartLoadingModuleLoadsByDemand() {
        var station = new Station();
        Station.Fill(station.SmartLoose, Host.Coal, true, 0);
        Station.Fill(station.Plain, Host.Iron, true, 0);

        // A smart module set to loading reports no product to the group, while the plain one
        // reports its own.
        Assert.True(TrainStationGroup.GetProductProto(station.SmartLoose).IsNone);
        Assert.Same(Host.Iron, TrainStationGroup.GetProductProto(station.Plain).Value);
    }

    [Fact]
    public void TrainIsHeldWhileAnUnloadingSmartModuleHoldsCargo() {
        var station = new Station();
        Station.Fill(station.SmartUnit, Host.Iron, false, 10);
        // While an unloading smart module still holds 10, the train's inactive duration reads zero
        // and it may not leave, even though Station set the duration to 1000.
        Assert.Equal(Duration.Zero, station.Train.StationInactiveDuration);
        Assert.False(station.Train.DepartConditionsMet());

        station.SmartUnit.StoredQuantity = 0.Quantity();
        // Cargo in a loading smart module or in an unloading plain one does not hold the train.
        Station.Fill(station.SmartLoose, Host.Coal, true, 10);
        Station.Fill(station.Plain, Host.Iron, false, 10);
        Assert.Equal(1000, station.Train.StationInactiveDuration.Ticks);
        Assert.True(station.Train.DepartConditionsMet());
    }
}
