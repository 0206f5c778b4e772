/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace SBM.Shared
{
	public class PlayerKickScanIgnore : MonoBehaviour
	{
	}
}
