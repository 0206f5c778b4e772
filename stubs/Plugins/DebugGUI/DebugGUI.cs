// Stand-in for the DebugGUI graph asset: keeps each graph's settings and plotted values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking.Debugging.DebugGUI
{
    public static partial class DebugGUI
    {
        public class GraphData
        {
            public string Label;
            public float Min, Max;
            public int Group;
            public Color Color;
            public readonly List<float> Values = new List<float>();
        }

        public static readonly Dictionary<object, GraphData> Graphs = new Dictionary<object, GraphData>();

        public static void SetGraphProperties(object key, string label, float min, float max, int group, Color color)
        {
            if (!Graphs.TryGetValue(key, out var graph)) Graphs[key] = graph = new GraphData();
            graph.Label = label; graph.Min = min; graph.Max = max; graph.Group = group; graph.Color = color;
        }

        public static void Graph(object key, float value)
        {
            if (Graphs.TryGetValue(key, out var graph)) graph.Values.Add(value);
        }

        public static void RemoveGraph(object key) => Graphs.Remove(key);
    }
}
