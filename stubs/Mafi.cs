// Plain stand-in for the game's types: the basic values, collections and logging that the mod uses.
using System;

namespace Mafi {
    /// <summary>Writes the game's log lines to the console.</summary>
    public static class Log {
        public static void Info(string message) => Console.WriteLine(message);
        public static void Warning(string message) => Console.WriteLine("WARNING " + message);
        public static void Error(string message) => Console.WriteLine("ERROR " + message);
    }

    /// <summary>A reference that may be absent.</summary>
    public readonly struct Option<T> where T : class {
        public static readonly Option<T> None = default;
        public Option(T value) { ValueOrNull = value; }
        public T? ValueOrNull { get; }
        public bool HasValue => ValueOrNull != null;
        public bool IsNone => ValueOrNull == null;
        public T Value => ValueOrNull ?? throw new InvalidOperationException("Option has no value.");
    }

    public static class Option {
        public static Option<T> Some<T>(T value) where T : class => new Option<T>(value);
        public static Option<T> SomeOption<T>(this T value) where T : class => new Option<T>(value);
    }

    /// <summary>A whole amount of a product.</summary>
    public readonly struct Quantity {
        public readonly int Value;
        public Quantity(int value) { Value = value; }
        public static Quantity operator +(Quantity a, Quantity b) => new Quantity(a.Value + b.Value);
        public static Quantity operator -(Quantity a, Quantity b) => new Quantity(a.Value - b.Value);
        public static bool operator <(Quantity a, Quantity b) => a.Value < b.Value;
        public static bool operator >(Quantity a, Quantity b) => a.Value > b.Value;
        public static bool operator <=(Quantity a, Quantity b) => a.Value <= b.Value;
        public static bool operator >=(Quantity a, Quantity b) => a.Value >= b.Value;
        public override string ToString() => Value.ToString();
    }

    public static class QuantityExtensions {
        public static Quantity Quantity(this int value) => new Quantity(value);
    }

    /// <summary>A span of simulation ticks.</summary>
    public readonly struct Duration {
        public static readonly Duration Zero = default;
        public readonly int Ticks;
        public Duration(int ticks) { Ticks = ticks; }
        public static bool operator >=(Duration a, Duration b) => a.Ticks >= b.Ticks;
        public static bool operator <=(Duration a, Duration b) => a.Ticks <= b.Ticks;
        public override string ToString() => Ticks + " ticks";
    }

    /// <summary>
    /// Stores the integer as it is, with no fractional part, unlike the game's Fix32, which is a
    /// fixed-point number.
    /// </summary>
    public readonly struct Fix32 {
        public static readonly Fix32 Zero = default;
        public readonly int Value;
        public Fix32(int value) { Value = value; }
        public static implicit operator Fix32(int value) => new Fix32(value);
    }

    public readonly struct Vector2f {
        public readonly Fix32 X, Y;
        public Vector2f(Fix32 x, Fix32 y) { X = x; Y = y; }
    }

    public readonly struct RelTile2f {
        public readonly int X, Y;
        public RelTile2f(int x, int y) { X = x; Y = y; }
    }

    public struct RelTile1f { }

    public struct ThicknessTilesF { }
}

namespace Mafi.Collections.ImmutableCollections {
    /// <summary>A fixed list; the default value is empty.</summary>
    public readonly struct ImmutableArray<T> {
        private readonly T[]? m_items;
        public ImmutableArray(T[] items) { m_items = items; }
        public int Length => m_items?.Length ?? 0;
        public bool IsEmpty => Length == 0;
        public T this[int index] => m_items![index];
        public bool Any(Func<T, bool> predicate) => m_items != null && Array.Exists(m_items, x => predicate(x));
    }

    public static class ImmutableArray {
        public static ImmutableArray<T> Create<T>(params T[] items) => new ImmutableArray<T>(items);
    }
}

namespace Mafi.Curves {
    using Mafi.Collections.ImmutableCollections;

    public sealed class CubicBezierCurve2f {
        public CubicBezierCurve2f(ImmutableArray<Vector2f> controlPoints) { ControlPoints = controlPoints; }
        public ImmutableArray<Vector2f> ControlPoints { get; }
    }
}

namespace Mafi.Localization {
    /// <summary>A text shown to the player.</summary>
    public readonly struct LocStrFormatted {
        public readonly string Value;
        public LocStrFormatted(string value) { Value = value; }
        public override string ToString() => Value;
    }
}
