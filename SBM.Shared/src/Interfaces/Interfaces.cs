using SBM.Shared.Save;
using SBM.Shared.Utilities;
using UnityEngine;



namespace SBM.Shared.Interfaces
{
    public delegate void OnKicked(GameObject kicker, Vector3 point, Vector3 direction, Vector3 normal, float strength);

    public interface IKickable
    {
        void OnKicked(GameObject kicker, Vector3 point, Vector3 direction, Vector3 normal, float strength);
    }

    public interface IWormholeSuckable
    {
        // invoked when the object begins the suck-in animation
        void OnSuckInStart();

        // invoked when the destiny is reached. Object might already be disabled at this point.
        void OnSuckInEnd();
    }


    public interface IColorable
    {
        void SetColor(Color color);
    }

    public interface IWearable
    {
        void AttachToWearer(IWearer wearer);
        void RemoveFromWearer();
    }

    public interface IWearer
    {
    }

    public interface IGrabbable
    {
        void OnGrabbed(GameObject grabbedBy);
        void OnGrabReleased(GameObject releasedBy);
    }

    public interface IOutOfBoundsResponse
    {
        void OutOfBoundsResponse();
    }

    public interface IWorldResettable
    {
        void OnWorldReset();
    }
}
