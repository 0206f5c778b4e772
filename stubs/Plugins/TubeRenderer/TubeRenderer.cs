// Stand-in for the Tube Renderer asset: keeps the tube's points and radius; no mesh is drawn.
using UnityEngine;

public partial class TubeRenderer : MonoBehaviour
{
    public Vector3[] points = new Vector3[0];
    public float radius = 0.1f;
    public bool isDynamic;

    public void MarkDynamic() => isDynamic = true;

    public void ForceUpdate() { }
}
