// Stand-in for the engine's VRage.Scene: the id of an object kept by a container, found through it.
using System;
using System.Collections.Generic;

namespace VRage.Scene
{
    public struct ObjectId<TContainer, TObject, TKey> : IEquatable<ObjectId<TContainer, TObject, TKey>>
        where TContainer : IMyObjectContainer<TKey, TObject>
    {
        public static readonly IEqualityComparer<ObjectId<TContainer, TObject, TKey>> Comparer = EqualityComparer<ObjectId<TContainer, TObject, TKey>>.Default;

        public readonly TKey Key;

        public ObjectId(TKey key) { Key = key; }

        public TKey Value => Key;

        public bool TryGetObject(TContainer container, out TObject instance)
        {
            instance = default;
            return container != null && container.TryGetObject(Key, out instance);
        }

        public bool Equals(ObjectId<TContainer, TObject, TKey> other) => EqualityComparer<TKey>.Default.Equals(Key, other.Key);
        public override bool Equals(object obj) => obj is ObjectId<TContainer, TObject, TKey> other && Equals(other);
        public override int GetHashCode() => EqualityComparer<TKey>.Default.GetHashCode(Key);
        public override string ToString() => Key?.ToString();
    }
}
