/*
 * Serializable enums naming UI input actions and the four navigation directions.
 */
using UnityEngine;

namespace SBM.UI.Utilities.Focus
{
	[System.Serializable]
	public enum UIInput
	{
		Submit,
		Cancel,
		Up,
		Down,
		Left,
		Right,
	}

	[System.Serializable]
	public enum UINav
	{
		Up,
		Down,
		Left,
		Right,
	}
	
}
