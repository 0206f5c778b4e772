// Stand-in for Unity's Behaviour: the enabled flag, which sends OnEnable/OnDisable.
using System;

namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; EngineHost.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => m_Enabled && IsLive;
        internal override bool IsEnabledSelf => m_Enabled;
    }
}
