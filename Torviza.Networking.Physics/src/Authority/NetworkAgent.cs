/*
 * Decides which agent simulates each NObject. After each physics step, UpdateLocalAgents has local
 * agents rebuild their auth chains from the NObjects under them and those they took, skipping any
 * NObject a stronger agent already holds. Remote agents fill their chains from received
 * PhysicsData in ReceiveChain. All agents share the static agents list that OnEnable and OnDisable
 * keep, and HasAuthorityOf and ClaimedByStrongerAgent read the chains these two paths fill.
 */
using System.Collections.Generic;
using Torviza.Networking.Physics.Data;
using Torviza.Networking.Physics.Objects;
using Torviza.Networking.Physics.Utilities;
using UnityEngine;

namespace Torviza.Networking.Physics.Authority
{
    /// <summary>
    /// Simulates the NObjects in its hierarchy, with every NObject their auth chains reach, and sends their
    /// states (Local), or receives the chains and states that another member's agent sends (Remote).
    /// An NObject claimed by two agents belongs to the one of higher rank, then of lower id.
    /// </summary>
    public class NetworkAgent : MonoBehaviour
    {
        private const float TakenAuthorityExpiry = 1f;

        [SerializeField]
        private AgentType type = AgentType.Local;

        [SerializeField]
        private AgentRankLevel rank = AgentRankLevel.Low;

        [SerializeField]
        private Color debugColor = Color.white;

        private NObject nObject;
        private AuthChainTable chains;
        /// <summary>
        /// NObjects claimed through TakeAuthorityOf, each dropped TakenAuthorityExpiry seconds
        /// after it was last re-added.
        /// </summary>
        private NListTimed taken;
        /// <summary>
        /// Tick of the packets that last filled a remote agent's chains.
        /// </summary>
        private TickNumber lastTick;
        private readonly List<NObject> own = new List<NObject>();

        private static readonly List<NetworkAgent> agents = new List<NetworkAgent>();
        private static readonly List<NetworkAgent> locals = new List<NetworkAgent>();

        public AgentType Type
        {
            get => type;
            set => type = value;
        }

        public Color DebugColor
        {
            get => debugColor;
            set => debugColor = value;
        }

        /// <summary>
        /// None when no NObject lies under this agent.
        /// </summary>
        internal NObjectId Id => nObject != null ? nObject.Id : NObjectId.None;

        internal AuthChainTable Chains => chains;

        private void Awake()
        {
            nObject = GetComponentInChildren<NObject>();
            chains = new AuthChainTable(2);
            taken = new NListTimed(TakenAuthorityExpiry);
        }

        private void OnEnable()
        {
            agents.Add(this);
            NetworkPhysics.OnReset += ClearAuthority;
        }

        private void OnDisable()
        {
            agents.Remove(this);
            NetworkPhysics.OnReset -= ClearAuthority;
            // Empties the chains so a disabled agent claims nothing and blocks no weaker agent.
            ClearAuthority();
        }

        private void OnDrawGizmos()
        {
            if (!NetworkPhysics.LocalDebugMode || chains == null) return;

            for (int c = 0; c < chains.Count; c++)
            {
                foreach (NObject n in (IEnumerable<NObject>)chains[c])
                {
                    if (n != null) n.DrawAuthVolumeGizmos(debugColor);
                }
            }
        }

        private void ClearAuthority()
        {
            chains.Clear();
            taken.Clear();
        }

        public static IEnumerable<NetworkAgent> GetLocalAgents() => GetAgents(AgentType.Local);

        public static IEnumerable<NetworkAgent> GetRemoteAgents() => GetAgents(AgentType.Remote);

        private static IEnumerable<NetworkAgent> GetAgents(AgentType agentType)
        {
            for (int a = 0; a < agents.Count; a++)
            {
                // Skips entries that compare equal to null, as destroyed objects do.
                if (agents[a] != null && agents[a].type == agentType) yield return agents[a];
            }
        }

        public static bool LocalAgentsHaveAuthorityOf(NObject n)
        {
            foreach (NetworkAgent agent in GetLocalAgents())
            {
                if (agent.HasAuthorityOf(n)) return true;
            }

            return false;
        }

        public bool HasAuthorityOf(NObject n) => n != null && chains != null && chains.Contains(n);

        public bool AuthorityOwnedByLocalAgents() => LocalAgentsHaveAuthorityOf(nObject);

        /// <summary> Claims the NObject's auth chain while it moves, and for a second after it stops. </summary>
        public void TakeAuthorityOf(NObject n)
        {
            taken.Add(n);
        }

        public void SetRank(AgentRankLevel rankLevel)
        {
            rank = rankLevel;
        }

        /// <summary> The other agent takes over: it gets this agent's enabled state and taken NObjects. </summary>
        public void SwapWithAgent(NetworkAgent other)
        {
            // Copied before the swap because, if this agent was enabled, disabling it runs
            // OnDisable, which clears taken.
            other.taken.AddRange(taken);
            (enabled, other.enabled) = (other.enabled, enabled);
        }

        private bool Outranks(NetworkAgent other)
        {
            // Higher rank wins; on equal rank the lower id wins, so of two Medium agents with ids
            // 3 and 7, agent 3 wins.
            return rank != other.rank ? rank > other.rank : Id < other.Id;
        }

        internal bool ClaimedByStrongerAgent(NObject n)
        {
            for (int a = 0; a < agents.Count; a++)
            {
                NetworkAgent agent = agents[a];
                if (agent != this && agent != null && agent.Outranks(this) && agent.HasAuthorityOf(n)) return true;
            }

            return false;
        }

        /// <summary> Rebuilds the local agents' auth chains after a physics step, stronger agents first. </summary>
        internal static void UpdateLocalAgents()
        {
            locals.Clear();
            locals.AddRange(GetLocalAgents());
            // Stronger agents sort first and build first, so when a weaker one checks
            // ClaimedByStrongerAgent it sees chains already rebuilt for this step.
            locals.Sort((a, b) => a.Outranks(b) ? -1 : b.Outranks(a) ? 1 : 0);

            for (int a = 0; a < locals.Count; a++)
            {
                locals[a].BuildChains();
            }
        }

        private void BuildChains()
        {
            chains.Clear();

            // Re-adds each taken NObject that is still moving, or that keeps authority when
            // motionless, so only the others age out; counting down from the starting count never
            // revisits anything Add appends.
            for (int t = taken.Count - 1; t >= 0; t--)
            {
                NObject n = taken[t];
                if (n != null && (n.HasMotion || !n.DeauthorizeWhenMotionless))
                {
                    taken.Add(n);
                }
            }

            // Ages taken by one physics step.
            taken.Update(Time.fixedDeltaTime);

            GetComponentsInChildren(false, own);
            // The agent's own hierarchy is claimed before taken NObjects, so a taken one already
            // in an own chain is skipped by the Contains check.
            Claim(own);
            Claim(taken);
        }

        private void Claim(IList<NObject> roots)
        {
            for (int r = 0; r < roots.Count; r++)
            {
                NObject root = roots[r];
                // A root without an id, one already chained, or one held by a stronger agent
                // starts no chain; members of a new chain are then filtered one by one, so a chain
                // lacks any NObject a stronger agent holds.
                if (root == null || root.Id == NObjectId.None || chains.Contains(root) || ClaimedByStrongerAgent(root)) continue;

                NList chain = chains.Add();
                NList whole = root.GetAuthChain();
                for (int c = 0; c < whole.Count; c++)
                {
                    NObject n = whole[c];
                    if (n != null && !ClaimedByStrongerAgent(n)) chain.Add(n);
                }
            }
        }

        /// <summary> Takes in one auth chain of this remote agent; a new tick replaces all of its chains. </summary>
        internal void ReceiveChain(TickNumber tick, PhysicsData data)
        {
            // A new tick drops all chains; chains of the same tick add up, one per packet.
            if (tick != lastTick)
            {
                chains.Clear();
                lastTick = tick;
            }

            // Grows the table up to the index, so if chain 2 arrives first, chains 0 and 1 are
            // created empty until their packets come.
            while (chains.Count <= data.AuthChainIndex)
            {
                chains.Add();
            }

            NList chain = chains[data.AuthChainIndex];
            chain.Clear();

            for (int d = 0; d < data.AuthDecs.Count; d++)
            {
                AuthDec authDec = data.AuthDecs[d];
                NObject n = NObject.GetById(authDec.NObjectId);
                if (n == null || ClaimedByStrongerAgent(n)) continue;

                chain.Add(n);
                // Received states are applied only to NObjects that no stronger agent holds.
                n.PushState(authDec.State);
            }
        }
    }
}
