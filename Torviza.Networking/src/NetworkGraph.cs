/*
 * Draws on-screen line graphs of ping and packet loss for each remote member of the network
 * session. NetworkGraph keeps a list of remote member ids, rebuilt from the session whenever
 * someone joins or leaves. Each frame it pushes one ping sample and one packet-loss sample per
 * member into the Plot at the same index. It then copies its inspector configs onto every plot and
 * graph, lets each Plot rescale its axes, and draws the enabled plots in OnGUI with GL
 * immediate-mode lines and quads. Each Graph keeps a rolling window of values, capped at its
 * maximum data-point count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking
{
    [ExecuteInEditMode]
    public class NetworkGraph : MonoBehaviour
    {
        [Header("Plots")]
        [SerializeField] private bool showPlots = true;
        
        [Header("Config")]
        [SerializeField] private Plot.LayoutConfig plotsLayoutConfig;
        [SerializeField] private Graph.LayoutConfig graphsLayoutConfig;
        [SerializeField] private Graph.YAxisConfig pingGraphYAxisConfig;
        [SerializeField] private Graph.XAxisConfig pingGraphXAxisConfig;
        [SerializeField] private Graph.XAxisConfig packetLossGraphXAxisConfig;
        [SerializeField] private Graph.YAxisConfig packetLossGraphYAxisConfig;
        
        [SerializeField] private List<Plot> plots;
        [SerializeField] private bool debugRandomData;

        private void Awake()
        {
            // Subscribing here and unsubscribing in OnDestroy keeps the session events from
            // calling into a destroyed component.
            Network.Session.OnMemberJoined += OnNetworkSessionMemberJoined;
            Network.Session.OnMemberLeft += OnNetworkSessionMemberLeft;
        }

        private void OnDestroy()
        {
            Network.Session.OnMemberJoined -= OnNetworkSessionMemberJoined;
            Network.Session.OnMemberLeft -= OnNetworkSessionMemberLeft;
        }

        /// <summary>
        /// Rebuilds the list from scratch with every session member except the local user. It is
        /// only called from the join and leave handlers, so it stays empty until one of those
        /// events fires.
        /// </summary>
        void RefreshRemoteMembersList()
        {
            remoteMembers.Clear();
            for(int i = 0; i < Network.Session.MemberCount; i++)
            {
                var memberId = Network.Session.GetMemberId(i);
                if (Network.Service.UserIsLocal(memberId))
                    continue;
                remoteMembers.Add(memberId);
            }
        }

        private void OnNetworkSessionMemberJoined(NetworkUserId memberId)
        {
            RefreshRemoteMembersList();
        }

        void OnNetworkSessionMemberLeft(NetworkUserId memberId, DisconnectReason reason)
        {
            RefreshRemoteMembersList();
        }
        
        void Update()
        {
            // Toggle visibility:
            if (Input.GetKey(KeyCode.Alpha6)
                && Input.GetKey(KeyCode.Alpha8)
                && Input.GetKeyDown(KeyCode.P))
            {
                // Holding 6 and 8 and then pressing P flips visibility; GetKeyDown makes the flip
                // happen once per press of P.
                showPlots = !showPlots;
            }

            // Update plot:
            if (debugRandomData) PushDebugStatsToPlot();
            else PushNetworkStatsToPlot();

            // Runs after the data push, so the autoscaled axes use this frame's values.
            UpdatePlots();
        }

        private List<NetworkUserId> remoteMembers = new List<NetworkUserId>();
        
        void PushNetworkStatsToPlot()
        {
            // Without a session nothing is pushed, and plot visibility is left as it was.
            if (!Network.Session.Exists)
                return;

            // Every plot starts hidden so that plots with no matching member stay off. Member i
            // fills plot i, and members beyond the plot count are not shown.
            foreach (var plot in plots)
            {
                plot.enabled = false;
            }

            for (int i = 0; i < remoteMembers.Count && i < plots.Count; i++)
            {
                var id = remoteMembers[i];
                float ping = Network.Session.GetMemberPing(id);
                // Packet loss is multiplied by 100 before plotting, so a reported 0.05 plots as 5.
                float packetLoss = Network.Session.GetMemberPacketLoss(id) * 100f;

                plots[i].enabled = true;
                // Graph 0 holds ping and graph 1 packet loss, the same indices UpdatePlots uses
                // for the ping and packet-loss axis configs.
                plots[i].PushValue(graphIndex: 0, value: ping);
                plots[i].PushValue(graphIndex: 1, value: packetLoss);
                plots[i].title = $"NETWORK USER: { Network.Service.GetUsernameById(id) }";
            }
        }

        void PushDebugStatsToPlot()
        {
            foreach (var p in plots)
            {
                // Fills both graphs of every plot with random values in 0..100 and leaves each
                // plot's enabled flag untouched, so the layout can be checked without a session.
                p.PushValue(graphIndex: 0, value: Random.Range(0f, 100f));
                p.PushValue(graphIndex: 1, value: Random.Range(0f, 100f));
            }
        }

        void UpdatePlots()
        {
            // Every frame, each plot's layout and each graph's layout and axis configs are
            // overwritten with this component's values, so edits made to a single plot in the
            // inspector are replaced. Every plot needs at least two graphs, for indices 0 and 1.
            for (int i = 0; i < plots.Count; i++)
            {
                Plot p = plots[i];
                p.layoutConfig = plotsLayoutConfig;
                for (int j = 0; j < p.GraphsCount; j++)
                {
                    p.SetGraphLayoutConfig(j, graphsLayoutConfig);
                }
                p.SetGraphYAxisConfig(graphIndex: 0, pingGraphYAxisConfig);
                p.SetGraphYAxisConfig(graphIndex: 1, packetLossGraphYAxisConfig);
                p.SetGraphXAxisConfig(graphIndex: 0, pingGraphXAxisConfig);
                p.SetGraphXAxisConfig(graphIndex: 1, packetLossGraphXAxisConfig);

                // Plot.Update may autoscale the y-axis min and max, but the copies above reset
                // them first each frame, so autoscaling reruns on the current values every time.
                p.Update();
            }
        }

        private void OnGUI()
        {
            // OnGUI can run several times per frame, once per GUI event, and the plots are drawn
            // on each call.
            if (!showPlots) return;
            
            foreach (var p in plots)
            {
                p.Draw();
            }
        }
    }

    /// <summary>
    /// One on-screen panel with a title and a vertical stack of graphs. Position, size and layout
    /// values are fractions of the screen or of the panel, and they are clamped to 0..1 when drawn.
    /// </summary>
    [System.Serializable]
    class Plot
    {
        [Header("Plot")]
        [SerializeField] public string title;
        [SerializeField] public bool enabled = true;
        
        [Header("Layout")]
        [SerializeField] private Vector2 plotPos;
        [SerializeField] private Vector2 plotSize;
        [SerializeField] public LayoutConfig layoutConfig;
        [System.Serializable]
        public struct LayoutConfig
        {
            public float graphsTopMargin;
            public float graphsBottomMargin;
            public float graphSpacing;
            public Vector2 titleLabelOffset;
        }
        
        [Header("Graphs")]
        [SerializeField] private List<Graph> graphs;

        [Header("DEBUG")]
        [SerializeField] public bool debugAddRandValues = false;
        [SerializeField] public float randMin;
        [SerializeField] public float randMax;
        
        /// <summary>
        /// A single material shared by all plots, created on the first draw.
        /// </summary>
        private static Material mat;

        public int GraphsCount => graphs.Count;
        
        public void Initialize()
        {
            foreach (var g in graphs)
            {
                g.Initialize();
            }
        }

        public void Draw()
        {
            if (!enabled) return;
            
            // Plot rect:
            plotSize = new Vector2(Mathf.Clamp01(plotSize.x), Mathf.Clamp01(plotSize.y));
            // The clamps write back into the fields, so out-of-range values set in the inspector
            // stay corrected.
            plotPos = new Vector2(Mathf.Clamp01(plotPos.x), Mathf.Clamp01(plotPos.y));

            // Layout config:
            layoutConfig.titleLabelOffset = new Vector2(Mathf.Clamp01(layoutConfig.titleLabelOffset.x), Mathf.Clamp01(layoutConfig.titleLabelOffset.y));
            layoutConfig.graphsTopMargin = Mathf.Clamp01(layoutConfig.graphsTopMargin);
            layoutConfig.graphsBottomMargin = Mathf.Clamp01(layoutConfig.graphsBottomMargin);
            layoutConfig.graphSpacing = Mathf.Clamp01(layoutConfig.graphSpacing);

            // Converts the fractions to pixels; e.g. plotPos (0.5, 0) and plotSize (0.5, 0.3) on a
            // 1920x1080 screen give a 960x324 panel at (960, 0).
            Rect plotRect = new Rect(new Vector2(Screen.width * plotPos.x, Screen.height * plotPos.y), new Vector2(Screen.width * plotSize.x, Screen.height * plotSize.y));
            // Draw title:
            GUI.Label(new Rect(
                plotRect.position.x + (layoutConfig.titleLabelOffset.x * plotRect.size.x), 
                plotRect.position.y + (layoutConfig.titleLabelOffset.y * plotRect.size.y), 
                plotRect.size.x, 
                plotRect.size.y - (layoutConfig.titleLabelOffset.y * plotRect.size.y)), title);
            // Draw frame:
            DrawQuad(plotRect, new Color(0f, 0f, 0f, 0.2f));

            // Calculate layout:
            float topMargin = plotRect.size.y * layoutConfig.graphsTopMargin;
            float bottomMargin = plotRect.size.y * layoutConfig.graphsBottomMargin;
            // The graph area is the panel minus the top and bottom margins, each a fraction of the
            // panel height.
            Rect graphAreaRect = new Rect(plotRect.position.x, plotRect.position.y + topMargin, plotRect.size.x, plotRect.size.y - topMargin - bottomMargin);
            float graphSpace = graphAreaRect.size.y * layoutConfig.graphSpacing;
            // Enabled graphs share the area with gaps between them; e.g. a 200-pixel area with
            // spacing 0.1 gives 20-pixel gaps, and two graphs get (200 - 20) / 2 = 90 pixels each.
            float graphHeight = (graphAreaRect.height - (graphSpace * (EnabledGraphsCount - 1))) / EnabledGraphsCount;

            Vector2 startGraphPos = graphAreaRect.position;

            // Disabled graphs take no space, and with no enabled graph the loop draws nothing.
            for (int i = 0; i < graphs.Count; i++)
            {
                Graph g = graphs[i];
                if (!g.enabled)
                    continue;
                
                Rect graphRect = new Rect(startGraphPos, new Vector2(graphAreaRect.size.x, graphHeight));
                DrawGraph(g, graphRect);
                startGraphPos += new Vector2(0f, graphHeight + graphSpace);
            }
        }

        public void Update()
        {
            for (int i = 0; i < graphs.Count; i++)
            {
                Graph g = graphs[i];
                if (debugAddRandValues) g.PushValue(Random.Range(randMin, randMax));

                // Ties the data-point count to the plot's width fraction: with autocalculate on,
                // plotSize.x 0.5 and widthPerDataPoint 200 give 100 points. With it off,
                // widthPerDataPoint is derived back from maxDataPoints the same way.
                if (g.xAxisConfig.autocalculateMaxDataPoints)
                {
                    g.xAxisConfig.maxDataPoints = (int)Mathf.Clamp(plotSize.x * g.xAxisConfig.widthPerDataPoint, 0, int.MaxValue);
                }
                else
                {
                    g.xAxisConfig.widthPerDataPoint = Mathf.Clamp(g.xAxisConfig.maxDataPoints / plotSize.x, 0, float.MaxValue);
                }

                // Enumerable.Min and Max throw on an empty sequence, so autoscaling waits until
                // the graph has values.
                if (g.ValueCount > 0)
                {
                    if (g.yAxisConfig.autoscaleMin) g.yAxisConfig.min = g.MinValue;
                    if (g.yAxisConfig.autoscaleMax) g.yAxisConfig.max = g.MaxValue;
                }
            }
        }

        public void PushValue(int graphIndex, float value)
        {
            // Indices past the graph count are ignored, so a plot with a single graph simply drops
            // the packet-loss sample. Negative indices are not checked.
            if (graphIndex >= graphs.Count) return;
            graphs[graphIndex].PushValue(value);
        }

        /// <summary>
        /// Unlike PushValue, these setters do not check the index.
        /// </summary>
        public void SetGraphLayoutConfig(int graphIndex, Graph.LayoutConfig layoutConfig)
        {
            graphs[graphIndex].layoutConfig = layoutConfig;
        }
        
        public void SetGraphYAxisConfig(int graphIndex, Graph.YAxisConfig yAxisConfig)
        {
            graphs[graphIndex].yAxisConfig = yAxisConfig;
        }
        
        public void SetGraphXAxisConfig(int graphIndex, Graph.XAxisConfig xAxisConfig)
        {
            graphs[graphIndex].xAxisConfig = xAxisConfig;
        }

        void DrawGraph(Graph g, Rect r)
        {
            // Draw titles:
            Graph.LayoutConfig layoutConfig = g.layoutConfig;

            // marginLeft and marginRight are fractions of the graph width taken off each side.
            Vector2 topLeft = r.position + new Vector2(r.width * layoutConfig.marginLeft, 0f);
            Vector2 topRight = topLeft + new Vector2(r.width * (1f - layoutConfig.marginRight - layoutConfig.marginLeft), 0f);
            Vector2 bottomLeft = topLeft + new Vector2(0f, r.height);
            Vector2 bottomRight = topRight + new Vector2(0f, r.height);

            Rect graphArea = new Rect(topLeft, new Vector2(topRight.x - topLeft.x, r.height));
            DrawQuad(graphArea, new Color(0f, 0f, 0f, 0.4f));
            DrawGraphValues(g, graphArea);
            
            // The y axis runs 5 pixels past the bottom and the x axis 5 pixels past the left edge,
            // so the two cross at the corner.
            DrawLine(topLeft, bottomLeft + new Vector2(0f, 5f), Color.white);
            DrawLine(bottomLeft - new Vector2(5f, 0f), bottomRight, Color.white);
            
            // Labels get a 1000x1000 rect so their text is not clipped by the rect size.
            GUI.Label(new Rect(topLeft.x + layoutConfig.labelOffset_Title.x, topLeft.y + layoutConfig.labelOffset_Title.y, 1000f, 1000f), g.title);
            
            // The axis min is labelled at the bottom and the max at the top, both rounded to whole
            // numbers by "F0".
            GUI.Label(new Rect(topLeft.x + layoutConfig.labelOffset_YAxisMin.x, topLeft.y + r.height + layoutConfig.labelOffset_YAxisMin.y, 1000f, 1000f), g.yAxisConfig.min.ToString("F0"));
            GUI.Label(new Rect(topLeft.x + layoutConfig.labelOffset_YAxisMax.x, topLeft.y + layoutConfig.labelOffset_YAxisMax.y, 1000f, 1000f), g.yAxisConfig.max.ToString("F0"));
        }

        int EnabledGraphsCount
        {
            get
            {
                int c = 0;
                for (int i = 0; i < graphs.Count; i++)
                {
                    if (graphs[i].enabled) c++;
                }
                return c;
            }
        }

        /// <summary>
        /// Each drawing call wraps its GL work in its own push and pop through GL_Init and
        /// GL_Finalize. GL.Clear with clearDepth true and clearColor false clears only depth and
        /// leaves what is already on screen. The built-in "Hidden/Internal-Colored" shader draws
        /// with the colors set by GL.Color.
        /// </summary>
        void GL_Init()
        {
            GL.PushMatrix();
            GL.Clear(true, false, Color.black);
            
            if (mat == null)
            {
                mat = new Material(Shader.Find("Hidden/Internal-Colored"));
            }
            
            mat.SetPass(0);
        }

        void GL_Finalize()
        { 
            GL.PopMatrix();
        } 
        
        void DrawLine(Vector2 a, Vector2 b, Color color)
        { 
            GL_Init();

            GL.Begin(GL.LINES);
            
            GL.Color(color);
            GL.Vertex3(a.x, a.y, 0);
            GL.Vertex3(b.x, b.y, 0);
            
            GL.End();
            
            GL_Finalize();
        }

        void DrawQuad(Rect r, Color color, bool filled = true)
        {
            GL_Init();
            
            GL.Begin(filled ? GL.QUADS : GL.LINES);
            GL.Color(color);
            
            GL.Vertex3(r.position.x, r.position.y, 0);
            GL.Vertex3(r.size.x + r.position.x, r.position.y, 0);
            GL.Vertex3(r.size.x + r.position.x, r.size.y + r.position.y, 0);
            GL.Vertex3(r.position.x, r.size.y + r.position.y, 0);
            
            GL.End();
            
            GL_Finalize();
        }

        void DrawGraphValues(Graph g, Rect r)
        {
            // Clamps the mapped value into the target range, so samples outside the axis min and
            // max are pinned to the edge of the graph.
            float GetGraphValue(float y, float fMin, float fMax, float graphMin, float graphMax)
            {
                return Mathf.Clamp(Map(y, fMin, fMax, graphMin, graphMax), graphMin, graphMax);
            }
            
            // Maps inverted: fMin lands on tMax and fMax on tMin. With a y axis of 0..100 over a
            // rect from y = 50 to 150, a value of 25 gives 150 - 25 = 125, so larger values sit
            // higher on screen. If fMin equals fMax, everything lands on tMax.
            float Map(float z, float fMin, float fMax, float tMin, float tMax)
            {
                float a = fMax != fMin ? (z - fMin) / (fMax - fMin) * (tMax - tMin) : 0f; 
                return tMax - a;
            }
            
            GL_Init();
            
            GL.Begin(GL.LINES);
            
            GL.Color(g.color);

            float min = g.yAxisConfig.min;
            float max = g.yAxisConfig.max;
            // maxDataPoints sets the x scale, so a window holding fewer values than that does not
            // fill the width.
            int dataPoints = g.xAxisConfig.maxDataPoints;

            int byteCount = g.ValueCount;
            // Draws one segment between each pair of neighbouring values, so n values give n - 1
            // segments, and the last index only ends a segment.
            for (int i = 0; i < byteCount; i++)
            {
                if (i + 1 >= byteCount) break;
                float y_preRead = g.GetValue(i);
                float y_postRead = g.GetValue(i + 1);

                float x_preRead = i;
                float x_postRead = i + 1;
                
                float y_graph_preRead = GetGraphValue(y_preRead, min, max, r.position.y, r.position.y + r.size.y);
                float y_graph_postRead = GetGraphValue(y_postRead, min, max, r.position.y, r.position.y + r.size.y);
                // x goes through the same inverted mapping, so index 0, the oldest value, sits at
                // the right edge and later values step leftwards.
                float x_graph_preRead = GetGraphValue(x_preRead, 0f, dataPoints, r.position.x, r.position.x + r.size.x);
                float x_graph_postRead = GetGraphValue(x_postRead, 0f, dataPoints, r.position.x, r.position.x + r.size.x);

                GL.Vertex3(x_graph_preRead, y_graph_preRead, 0);
                GL.Vertex3(x_graph_postRead, y_graph_postRead, 0);
            }

            GL.End();
            
            GL_Finalize();
        }
    }

    /// <summary>
    /// Holds a rolling list of samples together with its color, layout and axis settings;
    /// NetworkGraph copies the setting structs in every frame.
    /// </summary>
    [System.Serializable]
    class Graph
    {
        [Header("Graph config")]
        [SerializeField] public string title = "Title";
        
        [SerializeField] public Color color;
        [SerializeField] public bool enabled = true;

        [SerializeField] public LayoutConfig layoutConfig;
        [System.Serializable]
        public struct LayoutConfig
        {
            public float marginLeft;
            public float marginRight;
            public Vector2 labelOffset_Title;
            public Vector2 labelOffset_YAxisMin;
            public Vector2 labelOffset_YAxisMax;
        }

        [SerializeField] public YAxisConfig yAxisConfig;
        [System.Serializable]
        public struct YAxisConfig
        {
            public float min;
            public float max;
            public bool autoscaleMin;
            public bool autoscaleMax;
        }
        
        [SerializeField] public XAxisConfig xAxisConfig;
        [System.Serializable]
        public struct XAxisConfig
        {
            /// <summary>
            /// Caps the number of stored values and sets the x scale when drawing.
            /// </summary>
            public int maxDataPoints;
            public float widthPerDataPoint;
            public bool autocalculateMaxDataPoints;
        }
        
        /// <summary>
        /// The oldest sample is at index 0 and the newest at the end.
        /// </summary>
        private List<float> values = new List<float>();
        
        public void Initialize()
        {
            values = new List<float>();
        }

        public int ValueCount => values.Count;

        public float MinValue => System.Linq.Enumerable.Min(values);

        public float MaxValue => System.Linq.Enumerable.Max(values);

        public void PushValue(float value)
        {
            values.Add(value);
            // Drops the oldest values until the count fits; with maxDataPoints at 0 or below, the
            // list is emptied after every push.
            while (values.Count > xAxisConfig.maxDataPoints)
            {
                values.RemoveAt(0);
            }
        }

        public float GetValue(int index)
        {
            return values[index];
        }

    }
}
