// Stand-in for Unity's Resolution: a screen size and refresh rate.
namespace UnityEngine
{
    public partial struct Resolution : System.IEquatable<Resolution>
    {
        public int width;
        public int height;
        public int refreshRate;

        public bool Equals(Resolution other) => width == other.width && height == other.height && refreshRate == other.refreshRate;
        public override bool Equals(object obj) => obj is Resolution r && Equals(r);
        public override int GetHashCode() => (width * 397 ^ height) * 397 ^ refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }
}
