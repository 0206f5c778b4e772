/*
 * Wraps a ushort in a packed, serializable struct that converts implicitly to and from ushort.
 */
using UnityEngine;

namespace Torviza.Networking.Physics
{
	/// <summary> A unique session identifier. </summary>
	[System.Serializable, System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct PhysicsSessionId
	{
		/// <summary>
		/// Unity serializes this private field because of this attribute.
		/// </summary>
		[SerializeField]
		private ushort value;

		public static implicit operator PhysicsSessionId(ushort u)
		{
			return new PhysicsSessionId() { value = u };
		}

		public static implicit operator ushort(PhysicsSessionId t)
		{
			return t.value;
		}
	}
}
