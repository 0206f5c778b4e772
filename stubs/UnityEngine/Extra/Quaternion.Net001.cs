// Stand-in for Unity's Quaternion indexer: x, y, z, w by index 0-3.
namespace UnityEngine
{
    public partial struct Quaternion
    {
        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, 3 => w, _ => throw new System.IndexOutOfRangeException("Invalid Quaternion index!") };
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new System.IndexOutOfRangeException("Invalid Quaternion index!");
                }
            }
        }
    }
}
