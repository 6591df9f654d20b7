/*
 * Builds the departure-conditions tab of the station configuration window: a header with an add
 * button that opens a product picker, and a scrolling list with one row per condition of the shown
 * station. The tab observes the pair of StationDepartConditionManager.Version and the current
 * station root, and rebuilds every row from scratch when either changes. Picker and row buttons do
 * not add or remove rows themselves. They write through StationDepartConditionManager with
 * SetCondition or RemoveCondition, and the list is redrawn only through that observation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi;
using Mafi.Core.Entities;
using Mafi.Core.Input;
using Mafi.Core.Products;
using Mafi.Core.Syncers;
using Mafi.Core.Trains;
using Mafi.Localization;
using Mafi.Unity;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.Ui;
using Mafi.Unity.UserInterface;

namespace EVVANOR.SmartTrainStation.Ui;

/// <summary>
/// Tab content for "Departure Conditions" in the train station config window.
/// Shows a list of products with add/remove buttons and threshold adjustment.
/// </summary>
internal class StationDepartConditionTab : Column {
    /// <summary>
    /// Queried on every use rather than stored once, so each action and refresh works on the
    /// station the window shows at that moment; None means no station.
    /// </summary>
    private readonly Func<Option<ITrainStationRootWithRules>> m_stationRootFn;
    private readonly UiContext m_context;

    private readonly ScrollColumn m_scrollColumn;
    /// <summary>
    /// One placeholder label instance is reused across refreshes and put into the scroll column
    /// whenever there is nothing to list.
    /// </summary>
    private readonly Label m_noConditionsLabel;
    private readonly ButtonIconText m_addConditionBtn;

    public StationDepartConditionTab(
        Func<Option<ITrainStationRootWithRules>> stationRootFn,
        UiContext context,
        TrainStationManager stationManager) {
        m_stationRootFn = stationRootFn;
        m_context = context;

        this
            .AlignItemsStretch()
            .Gap(2.pt());

        // Header: description and add button
        var header = new PanelSubHeader();
        var headerRow = new Row(2.pt());
        headerRow.JustifyItemsSpaceBetween();

        m_addConditionBtn = new ButtonIconText(
            Button.General,
            "Assets/Unity/UserInterface/General/Plus128.png",
            ModTranslation.Loc("EVVANOR_SmartStation_AddDepartCondition"));
        // The popup attaches itself to the add button; no reference is kept because the button
        // owns it from here on. The filter is evaluated each time the picker opens, so products
        // that gained a condition since the last open drop out of the list.
        new ProtoPickerPopup<ProductProto>(
            GetAvailableProducts,
            ProtoPickerFactories.ProductFactory,
            OnProductSelected,
            m_addConditionBtn,
            ModTranslation.Loc("EVVANOR_SmartStation_AddDepartCondition"),
            ProtoPickerConfig.Products,
            true, true, null);

        headerRow.Add(m_addConditionBtn);
        header.BodyAdd(headerRow);
        this.Add(header);

        // Scroll column for conditions
        m_scrollColumn = new ScrollColumn().AlignSelfStretch().Gap(2.pt());
        this.Add(m_scrollColumn);

        // Placeholder for no conditions
        m_noConditionsLabel = new Label(ModTranslation.Loc("EVVANOR_SmartStation_NoConditions"))
            .Color(Theme.InactiveColor)
            .Padding(2.pt())
            .AlignSelfCenter();

        // Observe changes and the shown station, and refresh
        this.Observe(() => (StationDepartConditionManager.Version, m_stationRootFn().ValueOrNull))
            .DoOnSync(x => RefreshConditionList(x.ValueOrNull));
    }

    /// <summary>
    /// Rebuilds the list on each sync. A null root, or a root without conditions, shows only the
    /// placeholder; otherwise there is one row per condition, in the order GetConditions returns
    /// them.
    /// </summary>
    private void RefreshConditionList(ITrainStationRootWithRules? root) {
        m_scrollColumn.Clear();
        // The placeholder is detached first, so each refresh adds it back from a detached state
        // and at most once.
        m_noConditionsLabel.RemoveFromHierarchy();

        if (root == null) {
            m_scrollColumn.Add(m_noConditionsLabel);
            return;
        }

        var conditions = StationDepartConditionManager.GetConditions(root).ToList();
        if (conditions.Count == 0) {
            m_scrollColumn.Add(m_noConditionsLabel);
            return;
        }

        foreach (var condition in conditions) {
            // Each row receives the condition object itself plus the root it was read from, so its
            // buttons address that station and product.
            var row = new DepartConditionRow(m_context, m_stationRootFn, condition, root);
            m_scrollColumn.Add(row);
        }
    }

    /// <summary>
    /// Called by the picker each time it opens. Example: rules for products A and B, with a
    /// condition only on A, give [B]. If both already have conditions, every product in ProtosDb
    /// without a condition is offered instead, including ones no arrival rule mentions. With no
    /// station shown it returns an empty array.
    /// </summary>
    private IEnumerable<ProductProto> GetAvailableProducts() {
        var root = m_stationRootFn().ValueOrNull;
        if (root == null) return Array.Empty<ProductProto>();

        // Products already in the arrival rules that don't have a condition yet
        var ruleProducts = root.ArrivalRules.Values.Select(r => r.Product)
            .Where(p => !StationDepartConditionManager.GetCondition(root, p).HasValue)
            .ToList();

        // If none are available, fall back to all products without a condition
        if (ruleProducts.Count > 0) return ruleProducts;

        Log.Info("[EVVANOR.SmartTrainStation] GetAvailableProducts: ArrivalRules empty, returning all products from ProtosDb");
        return m_context.ProtosDb.All<ProductProto>()
            .Where(p => !StationDepartConditionManager.GetCondition(root, p).HasValue)
            .ToList();
    }

    /// <summary>
    /// New conditions start at a threshold of 100 and take their loading mode from the product's
    /// arrival rule, or loading mode when the product has no rule.
    /// </summary>
    private void OnProductSelected(ProductProto product) {
        var root = m_stationRootFn().ValueOrNull;
        if (root == null) return;

        Log.Info($"[EVVANOR.SmartTrainStation] Product selected: {product.Id}");

        if (root.ArrivalRules.TryGetValue(product, out var rule)) {
            StationDepartConditionManager.SetCondition(root, product, 100.Quantity(), rule.IsForLoading);
        } else {
            Log.Info($"[EVVANOR.SmartTrainStation] Product {product.Id} not in ArrivalRules, defaulting to loading mode");
            StationDepartConditionManager.SetCondition(root, product, 100.Quantity(), true);
        }
    }
}

/// <summary>
/// A single row in the departure condition list, showing a product icon,
/// current threshold, and +/- buttons.
/// </summary>
internal class DepartConditionRow : Row {
    /// <summary>
    /// The threshold and mode that the buttons read and send back come from this condition object.
    /// The row is replaced on the next refresh rather than updated in place.
    /// </summary>
    private readonly Func<Option<ITrainStationRootWithRules>> m_stationRootFn;
    private readonly StationDepartCondition m_condition;

    private readonly Icon m_productIcon;
    private readonly Label m_thresholdLabel;
    private readonly ButtonIcon m_decreaseBtn;
    private readonly ButtonIcon m_increaseBtn;
    private readonly ButtonIcon m_toggleBtn;
    private readonly ButtonIcon m_removeBtn;

    public DepartConditionRow(
        UiContext context,
        Func<Option<ITrainStationRootWithRules>> stationRootFn,
        StationDepartCondition condition,
        ITrainStationRootWithRules root) : base(2.pt()) {
        m_stationRootFn = stationRootFn;
        m_condition = condition;

        m_productIcon = new Icon().Value(condition.Product.IconPath);
        // The label starts empty and is filled right away from the condition's threshold quantity.
        m_thresholdLabel = new Label(new LocStrFormatted(""));
        UpdateThresholdDisplay();
        m_decreaseBtn = new ButtonIcon(Button.General, "Assets/Unity/UserInterface/General/Minus128.png")
            .OnClick(OnDecreaseClick);
        m_increaseBtn = new ButtonIcon(Button.General, "Assets/Unity/UserInterface/General/Plus128.png")
            .OnClick(OnIncreaseClick);
        // The toggle shows a checkmark for an enabled condition and a close mark for a disabled
        // one.
        m_toggleBtn = new ButtonIcon(Button.General, condition.IsEnabled
                ? "Assets/Unity/UserInterface/General/Checkmark128.png"
                : "Assets/Unity/UserInterface/General/Close128.png")
            .OnClick(OnToggleClick);
        m_removeBtn = new ButtonIcon(Button.General, "Assets/Unity/UserInterface/General/Trash128.png")
            .OnClick(OnRemoveClick);

        this.Add(m_productIcon);
        this.Add(m_thresholdLabel);
        this.Add(m_decreaseBtn);
        this.Add(m_increaseBtn);
        this.Add(m_toggleBtn);
        this.Add(m_removeBtn);
    }

    private void UpdateThresholdDisplay() {
        m_thresholdLabel.Value(new LocStrFormatted(m_condition.ThresholdQuantity.ToString()));
    }

    /// <summary>
    /// Lowers the threshold by 10 with a floor of 1: 25 becomes 15, 5 would become -5 and is
    /// clamped to 1, and 1 stays 1. The mode is sent back unchanged.
    /// </summary>
    private void OnDecreaseClick() {
        var root = m_stationRootFn().ValueOrNull;
        if (root == null) return;
        var newVal = m_condition.ThresholdQuantity - 10.Quantity();
        if (newVal < 1.Quantity()) newVal = 1.Quantity();
        StationDepartConditionManager.SetCondition(root, m_condition.Product, newVal, m_condition.IsForLoading);
    }

    /// <summary>
    /// Raises the threshold by 10 with no upper limit in this code, keeping the condition's mode.
    /// </summary>
    private void OnIncreaseClick() {
        var root = m_stationRootFn().ValueOrNull;
        if (root == null) return;
        var newVal = m_condition.ThresholdQuantity + 10.Quantity();
        StationDepartConditionManager.SetCondition(root, m_condition.Product, newVal, m_condition.IsForLoading);
    }

    /// <summary>
    /// Flips the enabled flag on the row's condition object and swaps its icon at once, then
    /// resubmits the unchanged threshold and mode through SetCondition. With no station shown, only
    /// the flag and icon change.
    /// </summary>
    private void OnToggleClick() {
        m_condition.IsEnabled = !m_condition.IsEnabled;
        m_toggleBtn.Icon.Value(
            m_condition.IsEnabled ? "Assets/Unity/UserInterface/General/Checkmark128.png" : "Assets/Unity/UserInterface/General/Close128.png");
        var root = m_stationRootFn().ValueOrNull;
        if (root != null) StationDepartConditionManager.SetCondition(root, m_condition.Product, m_condition.ThresholdQuantity, m_condition.IsForLoading);
    }

    /// <summary>
    /// Removes by station and product. The row itself is not detached here; it goes away when the
    /// list is rebuilt on the next observed change.
    /// </summary>
    private void OnRemoveClick() {
        var root = m_stationRootFn().ValueOrNull;
        if (root != null) StationDepartConditionManager.RemoveCondition(root, m_condition.Product);
    }
}
