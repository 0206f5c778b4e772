using UnityEngine;

namespace Torviza.Networking.Physics.Utilities
{
	/* Unlike a standard NList, an NListTimed is guaranteed to preserve all elements for a minimum amount of time after those elements are added.
	 * This is useful for cases where a state needs to persist, but might change before that state can be verified.
	 * 
	 * An example is the collision detection system - each frame the state of collisions is reported, and events of collision-enter and collision-exit should be fired.
	 * However, objects may flicker in and out of this state too quickly, so this options provide an opportunity for eliminating this flickering effect.
	*/

	[System.Serializable]
	internal class NListTimed : NList
	{
		[SerializeField]
		private float expiryTime;

		/// <summary>
		/// One timer per possible id, indexed by the id value like the base table.
		/// </summary>
		[SerializeField]
		private float[] timesRemaining;

		public float ExpiryTime
		{
			get => expiryTime;
			// Only ids added afterwards use the new value; running timers keep what they have.
			set => expiryTime = value;
		}

		public NListTimed(float expireAfter)
		{
			this.expiryTime = expireAfter;
			timesRemaining = new float[ushort.MaxValue];

			for(ushort i = 0; i < ushort.MaxValue; ++i)
			{
				timesRemaining[i] = 0;
			}
		}

		protected override void AddId(Objects.NObjectId id)
		{
			// Re-adding an id already present still resets its timer to the full expiry, because
			// only the base add returns early.
			base.AddId(id);
			timesRemaining[id] = expiryTime;
		}

		protected override bool RemoveId(Objects.NObjectId id)
		{
			timesRemaining[id] = 0;
			return base.RemoveId(id);
		}

		public override void Clear()
		{
			base.Clear();
			System.Array.Clear(timesRemaining, 0, timesRemaining.Length);
		}

		public void Update(float elapsed)
		{
			// Walks backwards because RemoveId shifts later entries down, which would otherwise
			// skip the entry after a removal.
			for(int i = Count - 1; i >= 0; i--)
			{
				Objects.NObjectId id = IdAtIndex(i);
				timesRemaining[id] -= elapsed;

				if(timesRemaining[id] <= 0)
				{
					RemoveId(id);
				}
			}
		}

		public void AddTestSet(int count)
		{
			for(int i = 0; i < count; i++)
			{
				// Uses ids 1 to count; count 10 adds ids 1 through 10.
				Objects.NObjectId id = new Objects.NObjectId((ushort)(i + 1));
				AddId(id);
			}
		}
	}
}
