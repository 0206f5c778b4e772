using System;
using System.Collections.Generic;

using UnityEngine;


namespace Torviza.Utilities
{
	public static class InputLookup
	{
		static Dictionary<string, string> LookupTable;


		// Porting the Input.GetKey* family of functions to their respective
		// Input.GetButton* counterparts would be a breaking change. Instead,
		// the rest of us will just have to look those up in an InputManager.asset dump.
		public static string ConvertKeycodeToInputManager(KeyCode keycode)
		{
			// Enum names such as "A" are the table keys. The Input Manager names are lowercase.
			string keyInput = keycode.ToString();
			
			// No Input entries for mouse buttons!
			if (keyInput.ToLower().Contains("mouse"))
			{
				return null;
			}

			// Only the letters A to Z are mapped. Every other keycode, including digits and
			// arrows, returns null.
			if (LookupTable.ContainsKey(keyInput))
			{
				return LookupTable[keyInput];
			}
			
			return null;
		}


		/// <summary>
		/// The table is filled once in the static constructor, so lookups never see a partial
		/// table.
		/// </summary>
		static InputLookup()
		{
			Dictionary<string, string> lutInit = new Dictionary<string, string>();

			lutInit.Add("A", "a");
			lutInit.Add("B", "b");
			lutInit.Add("C", "c");
			lutInit.Add("D", "d");
			lutInit.Add("E", "e");
			lutInit.Add("F", "f");
			lutInit.Add("G", "g");
			lutInit.Add("H", "h");
			lutInit.Add("I", "i");
			lutInit.Add("J", "j");
			lutInit.Add("K", "k");
			lutInit.Add("L", "l");
			lutInit.Add("M", "m");
			lutInit.Add("N", "n");
			lutInit.Add("O", "o");
			lutInit.Add("P", "p");
			lutInit.Add("Q", "q");
			lutInit.Add("R", "r");
			lutInit.Add("S", "s");
			lutInit.Add("T", "t");
			lutInit.Add("U", "u");
			lutInit.Add("V", "v");
			lutInit.Add("W", "w");
			lutInit.Add("X", "x");
			lutInit.Add("Y", "y");
			lutInit.Add("Z", "z");

			LookupTable = lutInit;
		}
	}
}
