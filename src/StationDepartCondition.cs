using Mafi;
using Mafi.Core.Products;

namespace EVVANOR.SmartTrainStation;

/// <summary>
/// Holds a train at a station until its product's storage is filled (loading) or emptied
/// (unloading) by the threshold.
/// </summary>
public class StationDepartCondition {
    public StationDepartCondition(ProductProto product, Quantity thresholdQuantity, bool isForLoading) {
        Product = product;
        ThresholdQuantity = thresholdQuantity;
        IsForLoading = isForLoading;
    }

    public ProductProto Product { get; }
    public Quantity ThresholdQuantity { get; }
    public bool IsForLoading { get; }
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// The threshold is capped at the capacity, so a threshold the storage cannot reach never holds
    /// a train for ever.
    /// </summary>
    public bool IsMet(Quantity current, Quantity capacity) {
        var limit = ThresholdQuantity < capacity ? ThresholdQuantity : capacity;
        return IsForLoading ? current >= limit : capacity - current >= limit;
    }
}
