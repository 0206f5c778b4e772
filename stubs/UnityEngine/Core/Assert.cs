// Stand-in for Unity's UnityEngine.Assertions.Assert: the parts only import its namespace.
namespace UnityEngine.Assertions
{
    public static partial class Assert { }
}
