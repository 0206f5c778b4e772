// Stand-in for Unity Services' InitializationOptions: holds the options set.
using System.Collections.Generic;

namespace Unity.Services.Core
{
    public partial class InitializationOptions
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }
}
