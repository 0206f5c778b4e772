// Stand-in for Facepunch.Steamworks' NetDebugOutput: the debug output levels.
namespace Steamworks
{
    public enum NetDebugOutput { None = 0, Bug = 1, Error = 2, Important = 3, Warning = 4, Msg = 5, Verbose = 6, Debug = 7, Everything = 8 }
}
