// Stand-in for the Deform plug-in's squash-and-stretch deformer: keeps its factor.
namespace Deform
{
    public partial class SquashAndStretchDeformer : Deformer
    {
        public float Factor { get; set; }
    }
}
