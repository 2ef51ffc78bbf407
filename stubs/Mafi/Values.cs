// Stand-in for the game: the plain values, options, log and attributes of namespace Mafi that the mod calls.
using System;
using System.Linq;

namespace Mafi
{
    /// <summary>Fixed-point number of the game; the stand-in keeps a double.</summary>
    public readonly record struct Fix32(double Value)
    {
        /// <summary>
        /// In the game Fix32 is a 32-bit fixed-point number, so its largest value is far below
        /// double.MaxValue and its fractions are rounded to a fixed step; the double kept in this
        /// stub neither overflows nor rounds that way, so sums and comparisons here can differ from
        /// the game's.
        /// </summary>
        public static readonly Fix32 MaxValue = new Fix32(double.MaxValue);
        public Fix32 Min(Fix32 other) => Value <= other.Value ? this : other;
        public Fix32 Max(Fix32 other) => Value >= other.Value ? this : other;
        public Fix32 ScaledBy(Percent percent) => new Fix32(Value * percent.Fraction);
        public int ToIntCeiled() => (int)Math.Ceiling(Value);
        public static Fix32 operator /(Fix32 a, Fix32 b) => new Fix32(a.Value / b.Value);
        public static bool operator <(Fix32 a, Fix32 b) => a.Value < b.Value;
        public static bool operator >(Fix32 a, Fix32 b) => a.Value > b.Value;
        public static bool operator <=(Fix32 a, Fix32 b) => a.Value <= b.Value;
        public static bool operator >=(Fix32 a, Fix32 b) => a.Value >= b.Value;
        public override string ToString() => Value.ToString();
    }

    public readonly record struct Percent(double Fraction)
    {
        public static readonly Percent Hundred = new Percent(1);
        public static Percent FromFloat(float fraction) => new Percent(fraction);
        public Fix32 ToFix32() => new Fix32(Fraction);
        public static Percent operator *(Percent p, int times) => new Percent(p.Fraction * times);
        public static Percent operator -(Percent p) => new Percent(-p.Fraction);
        public override string ToString() => $"{Fraction * 100:0.##}%";
    }

    public readonly record struct Quantity(int Value)
    {
        public static readonly Quantity Zero = new Quantity(0);
        public static readonly Quantity MaxValue = new Quantity(int.MaxValue);
        public bool IsPositive => Value > 0;
        public Quantity Min(Quantity other) => Value <= other.Value ? this : other;
        public Quantity ScaledBy(Percent percent) => new Quantity((int)Math.Round(Value * percent.Fraction));
        public static Quantity operator +(Quantity a, Quantity b) => new Quantity(a.Value + b.Value);
        public static Quantity operator -(Quantity a, Quantity b) => new Quantity(a.Value - b.Value);
        public static Quantity operator *(int times, Quantity q) => new Quantity(times * q.Value);
        public static bool operator <(Quantity a, Quantity b) => a.Value < b.Value;
        public static bool operator >(Quantity a, Quantity b) => a.Value > b.Value;
        public override string ToString() => Value.ToString();
    }

    /// <summary>A quantity that may be a fraction, such as a throughput per tick.</summary>
    public readonly record struct PartialQuantity(Fix32 Value)
    {
        public static readonly PartialQuantity Zero = new PartialQuantity(new Fix32(0));
        public static readonly PartialQuantity MaxValue = new PartialQuantity(Fix32.MaxValue);
        public PartialQuantity Min(PartialQuantity other) => new PartialQuantity(Value.Min(other.Value));
        public PartialQuantity Max(PartialQuantity other) => new PartialQuantity(Value.Max(other.Value));
    }

    public readonly record struct ProductQuantity(Core.Products.ProductProto Product, Quantity Quantity)
    {
        public ProductQuantity WithNewQuantity(Quantity quantity) => new ProductQuantity(Product, quantity);
        public override string ToString() => $"{Quantity} {Product}";
    }

    /// <summary>A span of sim ticks; the stand-in's sim runs 10 ticks per second.</summary>
    public readonly record struct Duration(int Ticks)
    {
        public const int TICKS_PER_SECOND = 10;
        public static Duration operator +(Duration a, Duration b) => new Duration(a.Ticks + b.Ticks);
        public static Duration operator *(Duration d, int times) => new Duration(d.Ticks * times);
        public static Duration operator /(Duration d, int divisor) => new Duration(d.Ticks / divisor);
    }

    /// <summary>Power in kW.</summary>
    public readonly record struct Electricity(int Value)
    {
        public static readonly Electricity Zero = new Electricity(0);
        public override string ToString() => $"{Value} kW";
    }

    public readonly record struct Computing(int Value)
    {
        public static readonly Computing Zero = new Computing(0);
    }

    /// <summary>A length in tiles.</summary>
    public readonly record struct RelTile1f(Fix32 Value)
    {
        public static RelTile1f FromTilesPerSecond(double tilesPerSecond) => new RelTile1f(new Fix32(tilesPerSecond / Duration.TICKS_PER_SECOND));
    }

    public readonly record struct RelTile3f;

    public readonly record struct ThicknessTilesI(int Value)
    {
        public bool IsNegative => Value < 0;
    }

    public readonly record struct ThicknessIRange(int From, int To);

    public readonly record struct Vector2i(int X, int Y);

    public readonly record struct ColorRgba(byte R, byte G, byte B, byte A)
    {
        public static readonly ColorRgba White = new ColorRgba(255, 255, 255, 255);
    }

    public readonly struct Option<T>
    {
        private readonly T m_value;

        private Option(T value)
        {
            m_value = value;
            HasValue = value != null;
        }

        public static Option<T> None => default;
        public bool HasValue { get; }
        public T Value => HasValue ? m_value : throw new InvalidOperationException($"Option<{typeof(T).Name}> has no value.");
        public static Option<T> Some(T value) => new Option<T>(value);
        public static implicit operator Option<T>(T value) => new Option<T>(value);
        public override string ToString() => HasValue ? m_value.ToString() : "None";
    }

    public static class Log
    {
        public static void Info(string message) => Console.WriteLine(message);
        public static void Warning(string message) => Console.WriteLine("WARNING: " + message);
    }

    public static class Assert
    {
        public static AssertInt That(int value) => new AssertInt(value);

        public readonly struct AssertInt
        {
            private readonly int m_value;
            public AssertInt(int value) { m_value = value; }
            public void IsNotZero()
            {
                if (m_value == 0) throw new InvalidOperationException("Assertion failed: the value is zero.");
            }
        }
    }

    public static class ValueExtensions
    {
        public static Quantity Quantity(this int value) => new Quantity(value);
        public static Percent Percent(this int value) => new Percent(value / 100.0);
        public static Electricity Kw(this int value) => new Electricity(value);
        public static Duration Ticks(this int value) => new Duration(value);
        public static int Abs(this int value) => Math.Abs(value);
        public static RelTile1f Tiles(this double value) => new RelTile1f(new Fix32(value));
        public static Fix32 ToFix32(this double value) => new Fix32(value);
        public static Fix32 ToFix32(this float value) => new Fix32(value);
        public static Fix32 ToFix32(this int value) => new Fix32(value);
        public static string RepeatString(this string value, int count) => string.Concat(Enumerable.Repeat(value, count));
    }

    public enum RegistrationMode
    {
        AsEverything,
    }

    /// <summary>Marks a class that the game creates once and hands to whoever asks for it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GlobalDependencyAttribute : Attribute
    {
        public GlobalDependencyAttribute(RegistrationMode mode) { Mode = mode; }
        public RegistrationMode Mode { get; }
    }

    /// <summary>Asks the game for the proto under the given id as a constructor argument.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ProtoDepAttribute : Attribute
    {
        public ProtoDepAttribute(string id) { Id = id; }
        public string Id { get; }
    }
}
