// Stand-in for Unity.Collections.NativeArray: an array view handed to Physics.ContactModifyEvent.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public partial struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] m_Array;
        /// <summary>
        /// The allocator is ignored, so Invalid or None is accepted here, where Unity throws an
        /// ArgumentException.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator) { m_Array = (T[])array.Clone(); }
        public NativeArray(int length, Allocator allocator) { m_Array = new T[length]; }
        public int Length => m_Array?.Length ?? 0;
        public bool IsCreated => m_Array != null;
        public T this[int index] { get => m_Array[index]; set => m_Array[index] = value; }
        public T[] ToArray() => (T[])m_Array.Clone();
        public void Dispose() => m_Array = null;
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_Array ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
