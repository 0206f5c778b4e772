using UnityEngine;
using Unity.Services.Core;
using Unity.Services.Analytics;
using Unity.Services.Core.Environments;

namespace SBM.Shared
{
    public class AnalyticsSystem : MonoBehaviour
    {
        private async void Awake()
        {
            // Unity editor sessions report to the "dev" environment and built players to
            // "production".
            var options = new InitializationOptions().SetEnvironmentName(Application.isEditor ? "dev" : "production");
            await UnityServices.InitializeAsync(options);
        }

        private async void Start()
        {
            try
            {
                // Unity does not wait for async Awake, so Start can begin before that
                // initialization completes.
                await UnityServices.InitializeAsync();
                await AnalyticsService.Instance.CheckForRequiredConsents();
            }
            catch (ConsentCheckException e)
            {
                // Failures are only logged; Start then returns without retrying.
                Debug.LogError($"AnalyticsService: required consents check failed: {e.Reason}");
            }
        }
    }
}
