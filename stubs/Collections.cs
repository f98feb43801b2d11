// Stand-in for the Unity.Collections package: managed memory behind the native containers.
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        TempJob,
    }

    public struct NativeArray<T> : IEnumerable<T>, System.IDisposable
    {
        readonly T[] items;

        /// <summary>
        /// The allocator is ignored and the array is wrapped, not copied into new memory as Unity's
        /// constructor does. Dispose frees nothing.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator) => items = array;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public struct FixedString128Bytes
    {
        readonly string value;

        FixedString128Bytes(string value) => this.value = value;

        public static implicit operator FixedString128Bytes(string value) => new FixedString128Bytes(value);
        public override string ToString() => value;
    }
}
