/*
 * Empty Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace SBM.Objects.World3.Minecart
{

    public class MinecartRailSleeper : MonoBehaviour
	{
	}
}
