/*
 * Logs the product name, version, Unity version, platform and data path once at startup, before
 * the splash screen, with no instance needed in any scene.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	public class LogVersionOnLoad : MonoBehaviour
	{
	    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
	    static void LogVersion()
		{
	        Debug.Log(string.Format(
				  "----- {0} -----\nVersion {1}\n"
				+ "Unity {2}\n"
				+ "Platform: {3}\nData path: {4}\n",
				Application.productName,
				
				Application.version,
				
				Application.unityVersion,
							
				Application.platform,
				
				Application.dataPath
				));
	    }
	}
}
