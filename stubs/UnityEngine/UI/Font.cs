// Stand-in for Unity's Font: a named font asset; renders nothing.
namespace UnityEngine
{
    public partial class Font : Object
    {
    }
}
