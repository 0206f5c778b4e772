// Stand-in for Unity's PhysicsScene: the one physics world, named by Physics.ContactModifyEvent.
namespace UnityEngine
{
    public partial struct PhysicsScene
    {
        public bool IsValid() => true;
        public void Simulate(float step) => Physics.Simulate(step);
    }
}
