/*
 * Fixed ids for the six smart module protos: unit, loose and fluid, each in a plain and an
 * electric form. Registration picks between each pair by its electric flag, and ProtosDb lookups
 * match an id by its string text.
 */
using Mafi.Core;

namespace EVVANOR.SmartTrainStation.Prototypes;

/// <summary>
/// Proto ids of the smart station modules; their text is what SmartStationPatch matches.
/// </summary>
public static class Ids {
    public static readonly Proto.ID TrainStationUnitSmart = new Proto.ID("CiPP-SmartStation-Unit.proto");
    public static readonly Proto.ID TrainStationUnitSmartElectric = new Proto.ID("CiPP-SmartStation-UnitElectric.proto");
    public static readonly Proto.ID TrainStationLooseSmart = new Proto.ID("CiPP-SmartStation-Loose.proto");
    public static readonly Proto.ID TrainStationLooseSmartElectric = new Proto.ID("CiPP-SmartStation-LooseElectric.proto");
    public static readonly Proto.ID TrainStationFluidSmart = new Proto.ID("CiPP-SmartStation-Fluid.proto");
    public static readonly Proto.ID TrainStationFluidSmartElectric = new Proto.ID("CiPP-SmartStation-FluidElectric.proto");
}
