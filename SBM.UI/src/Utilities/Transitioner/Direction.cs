/*
 * Serializable set of directions for UI transitions; None is the default value.
 */
namespace SBM.UI.Utilities.Transitioner
{	
	[System.Serializable]
	public enum Direction
	{
		None,
		Left,
		Right,
		Top,
		Bottom
	}
}
