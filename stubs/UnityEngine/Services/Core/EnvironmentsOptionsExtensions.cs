// Stand-in for Unity Services' environment option: SetEnvironmentName records the environment's name.
namespace Unity.Services.Core.Environments
{
    public static partial class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions options, string environmentName)
        {
            options.Values["com.unity.services.core.environment-name"] = environmentName;
            return options;
        }
    }
}
