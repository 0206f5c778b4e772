// Stand-in for Unity Services' UnityServices: initialisation succeeds at once; no service is reached.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static partial class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options = null) => Task.CompletedTask;
    }
}
