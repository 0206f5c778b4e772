// Stand-in for the Amplify Occlusion post effect: a component that is only switched on and off.
public partial class AmplifyOcclusionEffect : UnityEngine.MonoBehaviour
{
}
