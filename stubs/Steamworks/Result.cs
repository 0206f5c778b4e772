// Stand-in for Facepunch.Steamworks' Result: the result codes the stand-in reports.
namespace Steamworks
{
    public enum Result { OK = 1, Fail = 2 }
}
