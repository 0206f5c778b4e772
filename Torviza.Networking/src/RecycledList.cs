/*
 * Keeps a list of reusable T instances of which only the first count are live. Add either reuses
 * and resets a slot beyond count or grows the list, and Clear just zeroes count so the instances
 * survive for the next fill. Indexing and enumeration see only the live prefix. The constructor
 * preallocates initialCapacity instances, all of them unused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



namespace Torviza.Networking {
    [Serializable] public class RecycledList<T> : IEnumerable where T : class, IResettable, ICopyable<T>, new() {

        /// <summary>
        /// Number of live elements; list may hold more, which are spare instances kept for reuse.
        /// </summary>
        [SerializeField] private int        count;
        public int      Count => count;



        [SerializeField] private List<T>    list;



        public T      this[int index] {
                                        get {
                                                // Valid indexes are 0 to count - 1, so with count 3,
                                                // index 3 throws even if list holds more instances.
                                                if (index < 0 || index > count - 1)
                                                throw new IndexOutOfRangeException("Attempted to access index out of range of RecycledList contents! "+
                                                                                   $"(accessed index was {index}, but RecycledList.Count = {count}");


                                                return list[index];
                                            }
                                    }



        /// <summary>
        /// Builds a fresh list of only the live elements, allocating on each access.
        /// </summary>
        private List<T> DebugElements {
                                        get {
                                                var l = new List<T>();
                                                for (int i=0; i<count; i++) l.Add(this[i]);
                                                return l;
                                            }
                                    }



        public  RecycledList(int initialCapacity) {
                                                    list = new List<T>(initialCapacity);
                                                    for(int i=0; i<initialCapacity; i++) {
                                                            T t = new T();
                                                            list.Add(t);
                                                        }
                                                }



        public T      Add() {
                                count ++;

                                T t;
                                // With 4 spare instances and count going from 2 to 3, slot 2 is
                                // reused and reset; once count exceeds list.Count, a new T is
                                // appended.
                                if (list.Count < count) {   t = new T();            list.Add(t);    }
                                else                    {   t = list[count-1];      t.Reset();      }

                                return t;
                            }

        public T      AddCloneOf(T other) {
                                                T t = Add();
                                                // Copies other's state through CopyFrom onto the
                                                // reused or new slot.
                                                t.CopyFrom(other);
                                                return t;
                                            }

        public void     AddRange(RecycledList<T> range) {   for(int i=0; i<range.count; i++) AddCloneOf(range[i]);  }

        public void     RemoveAt(int index) {
                                                if (index >= 0 && index < count) {
                                                                                    // Removes the instance from the backing list itself,
                                                                                    // so later elements shift down and the removed
                                                                                    // instance is no longer kept for reuse; out-of-range
                                                                                    // indexes are ignored.
                                                                                    list.RemoveAt(index);
                                                                                    count --;
                                                                                }
                                            }


        /// <summary>
        /// Instances stay in list and are reset by Add as they are reused.
        /// </summary>
        public void     Clear() {   count = 0;  }


        public IEnumerator GetEnumerator() {
                                                for(int i=0; i<count; i++)  yield return list[i];
                                            }
    }
}
