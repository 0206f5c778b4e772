using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking.Physics.Utilities
{
	/* A representation of a list of network entities (nobjects).
	 * This class generates a fixed-size state-table corresponding to the deterministic 
	 * range of nobject ids which can exist in a networked game of Physics.
	 * This class intentionally does not have any notion of 'networking', it is simply a list
	 * of NObjects, which can be synchronized over a network, serialized, etc.
	*/
	[System.Serializable]
	internal class NList : IList<Objects.NObject>, IResettable, ICopyable<NList>
	{
		/// <summary>
		/// Indexed by the id value itself; true means the id is present. This gives constant-time
		/// ContainsId and must stay in step with idList and count.
		/// </summary>
		[SerializeField]
		private bool[] table = new bool[ushort.MaxValue];

		/// <summary>
		/// Ids in insertion order occupy slots 0 to count-1; slots at or beyond count are leftovers
		/// and are never read.
		/// </summary>
		[SerializeField]
		private Objects.NObjectId[] idList = new Objects.NObjectId[ushort.MaxValue];

		[SerializeField]
		private int count;

		protected const int Size = ushort.MaxValue;

		public int Count => count;

		public bool IsReadOnly => false;

		public Objects.NObject this[int index]
		{
			// Elements are resolved from stored ids on each read, so what comes back depends on
			// NObject.GetById at that moment.
			get => Objects.NObject.GetById(IdAtIndex(index));
			set
			{
				Debug.LogWarning("NList: setting of indexer is not supported");
			}
		}

		protected Objects.NObjectId IdAtIndex(int index)
		{
			// Only slots below count are valid; with count 3, index 3 throws even though the array
			// is larger.
			if(index < 0 || index > count - 1)
			{
				throw new System.IndexOutOfRangeException("Attempted to access index out of range of NList contents! (accessed index was " + index.ToString() + ", but NList.Count = " + count.ToString());
			}

			return idList[index];
		}

		protected bool ContainsId(Objects.NObjectId id)
		{
			return table[id];
		}

		protected virtual void AddId(Objects.NObjectId id)
		{
			if(id == Objects.NObjectId.None)
			{
				throw new System.Exception("NList: Something tried to add a zero NObjectId to this NList! This is not allowed!");
			}
			
			// Duplicates are ignored, so each id appears at most once, which lets RemoveId stop at
			// the first match.
			if(ContainsId(id))
			{
				return; //Don't add when this list already contains the object
			}

			table[id] = true;

			//New ids are appended after the last element.
			idList[count] = id;

			count += 1;
		}

		protected virtual bool RemoveId(Objects.NObjectId id)
		{
			if(!ContainsId(id)) //Optimization opt-out when this list does not contain the object.
			{
				return false;
			}
			
			table[id] = false;

			//Find the index at which the id exists in the list
			int index = -1;
			for(int i = 0; i < idList.Length; ++i)
			{
				if(idList[i] == id)
				{
					index = i;
					break;
				}
			}

			//Now, move all the elements down, overriding the removed element.
			for(int i = index; i < count - 1; i++)
			{
				//Technically, the last element in the list technically remains at its same value even after the following statement.
				//Due to deterministic constraints on the algorithm, we only ever need to preserve the first count elements. 
				//Therefore, we can just let the last element stay at its value, and decrement the count.
				idList[i] = idList[i + 1];
			}

			//This cuts off the 'last element' by not shrinking the fixed-size array, but removing the reference to it
			count -= 1;

			return true;
		}

		public virtual void Clear()
		{
			// Returning early when empty avoids wiping two 65535-entry arrays.
			if(count == 0) { return; }

			System.Array.Clear(table, 0, table.Length);
			System.Array.Clear(idList, 0, idList.Length);

			count = 0;
		}

		public void Add(Objects.NObject n)
		{
			AddId(n.Id);
		}

		public void AddRange(NList other)
		{
			// Copies by id, so no object lookup happens; ids already present are skipped.
			for(int i = 0; i < other.count; ++i)
			{
				Objects.NObjectId id = other.IdAtIndex(i);
				AddId(id);
			}
		}

		public void AddRange(IReadOnlyList<Objects.NObject> other)
		{
			for(int i = 0; i < other.Count; ++i)
			{
				Add(other[i]);
			}
		}

		public void CopyTo(Objects.NObject[] array, int arrayIndex)
		{
			for(int i = 0; i < count; ++i)
			{
				array[arrayIndex + i] = this[i];
			}
		}

		public bool Remove(Objects.NObject n)
		{
			return RemoveId(n.Id);
		}

		public void RemoveAt(int index)
		{
			Objects.NObjectId id = IdAtIndex(index);
			RemoveId(id);
		}

		public void RemoveAllOf(NList other)
		{
			for(int i = 0; i < other.count; i++)
			{
				Objects.NObjectId id = other.IdAtIndex(i);
				RemoveId(id);
			}
		}

		public void RemoveAllOf(IList<Objects.NObject> other)
		{
			for(int i = 0; i < other.Count; ++i)
			{
				Remove(other[i]);
			}
		}

		public void RemoveAllOf(IReadOnlyList<Objects.NObject> other)
		{
			for(int i = 0; i < other.Count; ++i)
			{
				Remove(other[i]);
			}
		}

		public bool Contains(Objects.NObject n)
		{
			return count == 0 ? false : ContainsId(n.Id);
		}

		public bool ContainsAnyOf(NList other)
		{
			for(int i = 0; i < other.Count; ++i)
			{
				if(Contains(other[i]))
				{
					return true;
				}
			}

			return false;
		}

		public bool ContainsAnyOf(IReadOnlyList<Objects.NObject> other)
		{
			for(int i = 0; i < other.Count; ++i)
			{
				if(Contains(other[i]))
				{
					return true;
				}
			}

			return false;
		}

		public int IndexOf(Objects.NObject n)
		{
			for(int i = 0; i < count; i++)
			{
				// Linear in count, and it compares the objects resolved from each id.
				if(this[i] == n)
				{
					return i;
				}
			}

			return -1;
		}

		public void Insert(int index, Objects.NObject item)
		{
			//Since this is an unordered collection, the index is ignored.
			AddId(item.Id);
		}

		IEnumerator<Objects.NObject> IEnumerable<Objects.NObject>.GetEnumerator() //IEnumerable<NObject>
		{
			for(int i = 0; i < count; ++i)
			{
				yield return this[i];
			}
		}

		public IEnumerator GetEnumerator() //IEnumerable
		{
			for(int i = 0; i < count; ++i)
			{
				yield return this[i];
			}
		}

		void IResettable.Reset()
		{
			Clear();
		}

		void ICopyable<NList>.CopyFrom(NList other)
		{
			// Clearing first means the result holds exactly the ids of other, in the order of
			// other.
			Clear();
			AddRange(other);
		}
	}
}
