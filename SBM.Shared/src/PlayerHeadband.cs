/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using SBM.Shared;

namespace SBM.Shared
{
	public class PlayerHeadband : MonoBehaviour
	{
	}
}
