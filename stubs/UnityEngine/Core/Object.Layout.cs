// Stand-in for Unity's Object layout: sequential, as Mono lets NetworkData (sequential) derive from it; CoreCLR needs the base to say so.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    [StructLayout(LayoutKind.Sequential)]
    public partial class Object
    {
    }
}
