using SBM.Shared.Interfaces;
using UnityEngine;


namespace SBM.Shared.Utilities
{
    public interface IImpaleable
    {
        void OnImpalement(Impaler impaler, Vector3 point, Vector3 dir);
    }
    public delegate void OnImpaled(Impaler impaler, Vector3 point, Vector3 dir);
}
