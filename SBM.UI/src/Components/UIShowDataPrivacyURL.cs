using UnityEngine;
using UnityEngine.Analytics;

namespace SBM.UI.Components
{
/// <summary>
/// Opens the analytics data privacy page URL once, so users can find the policy for analytics data collection.
/// </summary>
public class UIShowDataPrivacyURL : MonoBehaviour
{
	private const string PrefsKey = "HasAcknowledgedAnalyticsDataPrivacyURL";

	public void OpenDataPrivacyUrl()
	{
		// The flag is only stored after a successful fetch, so a failed fetch lets the next call
		// try again.
		if (PlayerPrefs.HasKey(PrefsKey) && PlayerPrefs.GetInt(PrefsKey) == 1)
		{
			// User has already acknowledge
			return;
		}

		DataPrivacy.FetchPrivacyUrl(OnUrlFetchSuccess, OnUrlFetchFailed);
	}

	private static void OnUrlFetchSuccess(string url)
	{
		Debug.LogWarning("Succesfully fetched data privacy page URL: " + url);

		// Saved right away, before opening the URL, so the acknowledgement persists even if the
		// app then loses focus or quits.
		PlayerPrefs.SetInt(PrefsKey, 1);
		PlayerPrefs.Save();
		Application.OpenURL(url);
	}

	private static void OnUrlFetchFailed(string reason)
	{
		Debug.LogWarning("Failed to get data privacy page URL: " + reason);
	}
}
}
