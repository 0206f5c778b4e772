// Stand-in for Unity Analytics' DataPrivacy: there is no analytics service here; the privacy page URL is the setting
// STANDIN_DATA_PRIVACY_URL. Without it the fetch fails, as it does when the service can't be reached.
using System;

namespace UnityEngine.Analytics
{
    public static partial class DataPrivacy
    {
        public static void FetchPrivacyUrl(Action<string> success, Action<string> failure = null)
        {
            var url = Environment.GetEnvironmentVariable("STANDIN_DATA_PRIVACY_URL");
            if (string.IsNullOrEmpty(url)) failure?.Invoke("The analytics service can't be reached.");
            else success?.Invoke(url);
        }
    }
}
