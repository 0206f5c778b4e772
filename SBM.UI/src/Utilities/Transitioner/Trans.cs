/*
 * Serializable enum naming the two transition phases, In and Out.
 */
namespace SBM.UI.Utilities.Transitioner
{
	
	[System.Serializable]
	public enum Trans
	{
		In,
		Out,
	}
}
