/*
 * Records float samples in a list, with Time.realtimeSinceStartup timestamps in a parallel list,
 * and computes the median, sum or sample count. Each result covers either all retained samples or
 * only those newer than a time window. When dataLife is positive, samples older than it are
 * dropped before the median and sum are computed.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Torviza.Networking {
    [System.Serializable] internal class StatsList {
        private List<float> data    = new List<float>();
        private List<float> times   = new List<float>();
        /// <summary>
        /// Scratch list reused by SampleCount, CalculateMedian and CalculateSum to avoid allocating
        /// on each call.
        /// </summary>
        private List<float> tmp     = new List<float>();

        [SerializeField] private int    count;

        [SerializeField] private float  megabytes;

        public float?   Latest => (data.Count > 0) ? data[data.Count-1] : null as float?;

        /// <summary>
        /// Maximum age in seconds of retained samples; 0 or less keeps every sample.
        /// </summary>
        private float   dataLife;


        public          StatsList(float dataLife = 0f) {    this.dataLife = dataLife;   }


        private void RemoveExpired() {
            if (dataLife <= 0f) return;

            float t = Time.realtimeSinceStartup - dataLife;
            // Walks backward so RemoveAt does not shift entries still to be visited; data and
            // times are removed together so their indexes stay aligned.
            for (int i=times.Count-1; i>=0; i--)
            if (times[i] < t) {
                times.RemoveAt(i);
                data.RemoveAt(i);
            }
        }

        public void     Clear() {   data.Clear();     times.Clear();    count = 0;  megabytes = 0;   }

        public void     Add(float value) {
            float val=value;

            data.Add(val);
            times.Add(Time.realtimeSinceStartup);

            count++;
            megabytes = (data.Count + times.Count) * 0.000001f;
        }

        private void    GetDataYoungerThan(float seconds, List<float> output) {
                            output.Clear();

                            float tMax = Time.realtimeSinceStartup;

                            // Timestamps are appended in increasing order, so scanning from the
                            // newest stops at the first entry at least seconds old; output is
                            // therefore filled newest first.
                            for (int i=times.Count-1; i>=0; i--)
                                if (tMax - times[i] < seconds)   output.Add(data[i]);
                                else return;
                        }



        public int      SampleCount(float timeWindow = 0f) {
                                if (timeWindow <= 0) return data.Count;

                                tmp.Clear();
                                GetDataYoungerThan(timeWindow, tmp);
                                return tmp.Count;
                            }

        
        public float    CalculateMedian(float timeWindow = 0f) {
            if (data.Count == 0) return 0;

            RemoveExpired();

            tmp.Clear();
            if (timeWindow > 0) GetDataYoungerThan(timeWindow, tmp);
            else                tmp.AddRange(data);

            if (tmp.Count == 0) return 0;

            tmp.Sort();

            float median;
            // An even count averages the two middle values: sorted [1, 2, 3, 5] gives (2 + 3) *
            // 0.5 = 2.5, while an odd [1, 4, 9] gives 4.
            if (tmp.Count % 2 == 0) {
                float lower = tmp[tmp.Count/2 - 1];
                float higher = tmp[tmp.Count/2];
                median = (lower + higher) * 0.5f;
            } else median = tmp[tmp.Count/2];

            return median;
        }


        public float    CalculateSum(float timeWindow = 0f) {
                            RemoveExpired();

                            tmp.Clear();
                            if (timeWindow > 0) GetDataYoungerThan(timeWindow, tmp);
                            else                tmp.AddRange(data);

                            float sum = 0;
                            for (int i=0; i<tmp.Count; i++) sum += tmp[i];

                            return sum;
                        }
    }
}
