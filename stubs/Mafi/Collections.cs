// Stand-in for the game: the collections that the mod calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mafi.Serialization;

namespace Mafi.Collections
{
    public class Lyst<T> : List<T>
    {
    }
}

namespace Mafi.Collections.ImmutableCollections
{
    public readonly struct ImmutableArray<T> : IEnumerable<T>
    {
        private readonly T[] m_items;

        internal ImmutableArray(T[] items) { m_items = items; }

        public static readonly ImmutableArray<T> Empty = new ImmutableArray<T>(Array.Empty<T>());
        public int Length => m_items?.Length ?? 0;
        public T this[int index] => m_items[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_items ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static void Serialize(ImmutableArray<T> value, BlobWriter writer)
        {
            writer.WriteInt(value.Length);
            foreach (T item in value)
            {
                writer.WriteGeneric(item);
            }
        }

        public static ImmutableArray<T> Deserialize(BlobReader reader)
        {
            var items = new T[reader.ReadInt()];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = reader.ReadGenericAs<T>();
            }
            return new ImmutableArray<T>(items);
        }
    }

    public static class ImmutableArray
    {
        public static ImmutableArray<T> Create<T>(params T[] items) => new ImmutableArray<T>((T[])items.Clone());
        public static ImmutableArray<T> ToImmutableArray<T>(this IEnumerable<T> items) => new ImmutableArray<T>(items.ToArray());
    }
}
