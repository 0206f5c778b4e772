// Stand-in for Unity Analytics' AnalyticsService: custom events are written to the log, nothing is sent.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Analytics
{
    public partial class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public void CustomData(string eventName, IDictionary<string, object> eventParams) =>
            Debug.Log($"Analytics event {eventName}: {string.Join(", ", eventParams.Select(p => p.Key + "=" + p.Value))}");

        // No consent law is asked about here, so none is required.
        public Task<List<string>> CheckForRequiredConsents() => Task.FromResult(new List<string>());
    }
}
