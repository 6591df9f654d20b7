// Plain stand-in for the game's types: a UI element tree with no renderer, the proto picker and
// the train station window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Core;
using Mafi.Core.Input;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Syncers;
using Mafi.Core.Trains;
using Mafi.Localization;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.UserInterface;

namespace Mafi.Unity {
    public sealed class UiContext {
        public UiContext(ProtosDb protosDb) { ProtosDb = protosDb; }
        public ProtosDb ProtosDb { get; }
    }
}

namespace Mafi.Unity.Ui {
    public static class Theme {
        public const string InactiveColor = "#808080";
    }
}

namespace Mafi.Unity.UserInterface {
    /// <summary>Runs its action on the first sync and whenever the observed value changed.</summary>
    public sealed class Observer<T> {
        private readonly Func<T> m_getter;
        private Action<T>? m_action;
        private bool m_synced;
        private T m_last = default!;

        public Observer(Func<T> getter) { m_getter = getter; }

        public void DoOnSync(Action<T> action) => m_action = action;

        internal void Sync() {
            var value = m_getter();
            if (m_synced && EqualityComparer<T>.Default.Equals(value, m_last)) return;
            m_synced = true;
            m_last = value;
            m_action?.Invoke(value);
        }
    }
}

namespace Mafi.Unity.UiToolkit {
    public readonly struct Px {
        public readonly int Value;
        public Px(int value) { Value = value; }
    }

    /// <summary>An element with children and observers.</summary>
    public class UiComponent {
        private readonly List<UiComponent> m_children = new List<UiComponent>();
        private readonly List<Action> m_observers = new List<Action>();

        public UiComponent? Parent { get; private set; }
        public IReadOnlyList<UiComponent> Children => m_children;

        public void Add(UiComponent child) {
            child.RemoveFromHierarchy();
            child.Parent = this;
            m_children.Add(child);
        }

        public void Clear() {
            foreach (var child in m_children) child.Parent = null;
            m_children.Clear();
        }

        public void RemoveFromHierarchy() {
            Parent?.m_children.Remove(this);
            Parent = null;
        }

        public Observer<T> Observe<T>(Func<T> getter) {
            var observer = new Observer<T>(getter);
            m_observers.Add(observer.Sync);
            return observer;
        }

        /// <summary>The host's sync pass: this element's observers, then its children's.</summary>
        public void SyncUpdate() {
            foreach (var observer in m_observers) observer();
            foreach (var child in m_children.ToArray()) child.SyncUpdate();
        }

        /// <summary>Every element of type T in this tree, depth first.</summary>
        public IEnumerable<T> All<T>() where T : UiComponent =>
            m_children.SelectMany(c => c.All<T>().Prepend(c as T)).OfType<T>();
    }

    /// <summary>Layout calls; without a renderer they only return the element.</summary>
    public static class UiComponentExtensions {
        public static Px pt(this int value) => new Px(value);
        public static T AlignItemsStretch<T>(this T c) where T : UiComponent => c;
        public static T AlignSelfStretch<T>(this T c) where T : UiComponent => c;
        public static T AlignSelfCenter<T>(this T c) where T : UiComponent => c;
        public static T JustifyItemsSpaceBetween<T>(this T c) where T : UiComponent => c;
        public static T Gap<T>(this T c, Px gap) where T : UiComponent => c;
        public static T Padding<T>(this T c, Px padding) where T : UiComponent => c;
        public static T Color<T>(this T c, string color) where T : UiComponent => c;

        public static T OnClick<T>(this T button, Action onClick) where T : Button {
            button.ClickHandler = onClick;
            return button;
        }
    }
}

namespace Mafi.Unity.UiToolkit.Component {
    public class Column : UiComponent { }

    public class ScrollColumn : Column { }

    public class Row : UiComponent {
        public Row(Px gap = default) { }
    }

    public class Label : UiComponent {
        public Label(LocStrFormatted text) { Text = text.Value; }
        public string Text { get; private set; }
        public Label Value(LocStrFormatted text) {
            Text = text.Value;
            return this;
        }
    }

    public class Icon : UiComponent {
        public string Path { get; private set; } = "";
        public Icon Value(string path) {
            Path = path;
            return this;
        }
    }
}

namespace Mafi.Unity.UiToolkit.Library {
    public class Button : UiComponent {
        public const string General = "General";
        public Action? ClickHandler { get; set; }
        /// <summary>The host presses the button.</summary>
        public void Click() => ClickHandler?.Invoke();
    }

    public class ButtonIcon : Button {
        public ButtonIcon(string style, string iconPath) { Icon.Value(iconPath); }
        public Icon Icon { get; } = new Icon();
    }

    public class ButtonIconText : ButtonIcon {
        public ButtonIconText(string style, string iconPath, LocStrFormatted text) : base(style, iconPath) { }
    }

    public class PanelSubHeader : UiComponent {
        public void BodyAdd(UiComponent content) => Add(content);
    }
}

namespace Mafi.Unity.Ui.Library {
    public sealed class ProtoPickerConfig {
        public static readonly ProtoPickerConfig Products = new ProtoPickerConfig();
    }

    public class ProtoPickerOptionButton : Button {
        public ProtoPickerOptionButton(Proto proto) { Proto = proto; }
        public Proto Proto { get; }
    }

    public static class ProtoPickerFactories {
        public static ProtoPickerOptionButton ProductFactory(ProductProto product) => new ProtoPickerOptionButton(product);
    }

    /// <summary>Opens under its button with one option per product the filter gives now.</summary>
    public class ProtoPickerPopup<T> : Column where T : Proto {
        public ProtoPickerPopup(Func<IEnumerable<T>> protosFilter, Func<T, ProtoPickerOptionButton> optionFactory,
            Action<T> onSelected, Button button, LocStrFormatted title, ProtoPickerConfig config,
            bool closeOnSelect, bool showSearch, object? tooltip) {
            button.OnClick(() => {
                Clear();
                foreach (var proto in protosFilter()) {
                    Add(optionFactory(proto).OnClick(() => {
                        onSelected(proto);
                        RemoveFromHierarchy();
                    }));
                }
                button.Add(this);
            });
        }
    }
}

namespace Mafi.Unity.Ui.Trains {
    /// <summary>The station window: it keeps the tabs added to it.</summary>
    public class TrainStationConfigurationUi : Column {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrainStationConfigurationUi(Func<Option<ITrainStationRootWithRules>> stationRootFn, UiContext context,
            Func<Option<ITrainStationRootWithRules>> stationWithRulesFn, TrainStationManager stationManager,
            IEntitySelectorController entitySelector, ProtosDb protosDb, SyncerPrototypesIconsRenderer iconsRenderer) { }

        public List<(LocStrFormatted Title, UiComponent Content, string IconPath)> Tabs { get; } =
            new List<(LocStrFormatted Title, UiComponent Content, string IconPath)>();

        public void AddTab(LocStrFormatted title, UiComponent content, string iconPath) {
            Tabs.Add((title, content, iconPath));
            Add(content);
        }
    }
}
