using System.Collections.Generic;
using System.Linq;
using Mafi;
using Mafi.Core.Entities;
using Mafi.Core.Products;

namespace EVVANOR.SmartTrainStation;

/// <summary>
/// Keeps each station's departure conditions in memory, keyed by the station entity's id, in the
/// order they were added.
/// </summary>
public static class StationDepartConditionManager {
    private static readonly Dictionary<int, List<StationDepartCondition>> s_conditions =
        new Dictionary<int, List<StationDepartCondition>>();

    /// <summary>Grows on every change, so the tab knows when to refresh.</summary>
    public static int Version { get; private set; }

    public static bool HasAnyCondition(IEntity station) {
        return s_conditions.TryGetValue(station.Id, out var list) && list.Count > 0;
    }

    public static IEnumerable<StationDepartCondition> GetConditions(IEntity station) {
        return s_conditions.TryGetValue(station.Id, out var list) ? list : Enumerable.Empty<StationDepartCondition>();
    }

    public static Option<StationDepartCondition> GetCondition(IEntity station, ProductProto product) {
        var condition = GetConditions(station).FirstOrDefault(c => c.Product == product);
        return condition != null ? Option.Some(condition) : Option<StationDepartCondition>.None;
    }

    /// <summary>
    /// Adds the product's condition, or replaces it in its place keeping whether it is enabled.
    /// </summary>
    public static void SetCondition(IEntity station, ProductProto product, Quantity threshold, bool isForLoading) {
        if (!s_conditions.TryGetValue(station.Id, out var list)) {
            list = new List<StationDepartCondition>();
            s_conditions.Add(station.Id, list);
        }
        var condition = new StationDepartCondition(product, threshold, isForLoading);
        int index = list.FindIndex(c => c.Product == product);
        if (index < 0) {
            list.Add(condition);
        } else {
            condition.IsEnabled = list[index].IsEnabled;
            list[index] = condition;
        }
        Version++;
    }

    public static void RemoveCondition(IEntity station, ProductProto product) {
        if (s_conditions.TryGetValue(station.Id, out var list) && list.RemoveAll(c => c.Product == product) > 0) {
            Version++;
        }
    }
}
