using System.Collections.Generic;
using Mafi.Localization;

namespace EVVANOR.SmartTrainStation;

/// <summary>
/// English texts of the mod's translation keys.
/// </summary>
internal static class ModTranslation {
    private static readonly Dictionary<string, string> s_english = new Dictionary<string, string> {
        ["EVVANOR_SmartStation_DepartConditionsTab"] = "Departure conditions",
        ["EVVANOR_SmartStation_AddDepartCondition"] = "Add condition",
        ["EVVANOR_SmartStation_NoConditions"] = "No departure conditions",
    };

    /// <summary>An unknown key comes back as the key itself.</summary>
    public static LocStrFormatted Loc(string key) {
        return new LocStrFormatted(s_english.TryGetValue(key, out var text) ? text : key);
    }
}
