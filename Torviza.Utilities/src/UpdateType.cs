namespace Torviza.Utilities
{
    public enum UpdateType
    {
        Update,
        FixedUpdate,
        LateUpdate
    }

    public enum TransformType
    {
        Local,
        World
    }
}
