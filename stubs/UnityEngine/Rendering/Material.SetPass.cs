// Stand-in for Unity's Material.SetPass: no renderer draws here, so the pass is always ready.
namespace UnityEngine
{
    public partial class Material
    {
        public bool SetPass(int pass) => true;
    }
}
