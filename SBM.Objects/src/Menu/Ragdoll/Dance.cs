/*
 * Describes a looping dance as an ordered list of sequences, each lasting some number of music
 * bars. GetSequenceAtTime wraps the elapsed bars around the total length and walks the list to
 * find the active sequence and how far through it playback is. The context menu commands overwrite
 * every sequence's duration with one fixed fraction of a bar.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SBM.Objects.Menu.Ragdoll
{
    /// <summary>
    /// Specifies a dance that will play using a DanceController.
    /// Defines a set of dance moves and the duration of each move.
    /// </summary>
    public class Dance : MonoBehaviour
    {
        [SerializeField]
        private List<DanceSequence> sequences;

        [SerializeField]
        private bool includesJumping;

        public bool IncludesJumping => includesJumping;

        public DanceSequence GetSequenceAtTime(float barsElapsed, out float progress_t)
        {
            float totalDuration = 0;

            for (int i = 0; i < sequences.Count; i++)
            {
                totalDuration += sequences[i].DurationMusicBars;
            }

            // Wraps time so the dance loops. For durations 1, 0.5 and 1 the total is 2.5, so 6.2
            // bars elapsed leaves 1.2. Subtracting the first sequence leaves 0.2, which is less
            // than 0.5, so the second sequence is chosen with progress 0.4.
            float remainingBars = barsElapsed % totalDuration;

            // An empty list throws here. A total of zero makes remainingBars NaN.
            DanceSequence sequence = sequences[0];

            for (int i = 0; i < sequences.Count; i++)
            {
                sequence = sequences[i];

                // The comparison is strict, so a time landing exactly on a boundary selects the
                // next sequence, with progress 0.
                if (remainingBars - sequence.DurationMusicBars < 0)
                {
                    break;
                }
                else
                {
                    remainingBars -= sequence.DurationMusicBars;
                }
            }

            progress_t = remainingBars / sequence.DurationMusicBars;
            return sequence;
        }

        /// <summary>
        /// This writes through the DurationMusicBars setter, which ignores the value outside the
        /// editor.
        /// </summary>
        private void SetDurations(float duration)
        {
            for (int i = 0; i < sequences.Count; i++)
            {
                sequences[i].DurationMusicBars = duration;
            }
        }

        [ContextMenu("Sequence durations/Set all/1 Bar")]
        public void SetDurations_1Bar()
        {
            SetDurations(1.0f);
        }

        [ContextMenu("Sequence durations/Set all/Half Bar")]
        public void SetDurations_HalfBar()
        {
            SetDurations(0.5f);
        }

        [ContextMenu("Sequence durations/Set all/1 Beat")]
        public void SetDurations_1Beat()
        {
            // These presets treat a bar as four beats, so one beat is 0.25 bars and an eighth beat
            // is 0.03125.
            SetDurations(0.25f);
        }

        [ContextMenu("Sequence durations/Set all/Half Beat")]
        public void SetDurations_HalfBeat()
        {
            SetDurations(0.5f * 0.25f);
        }

        [ContextMenu("Sequence durations/Set all/Quarter Beat")]
        public void SetDurations_QuarterBeat()
        {
            SetDurations(0.25f * 0.25f);
        }

        [ContextMenu("Sequence durations/Set all/Eighth Beat")]
        public void SetDurations_EighthBeat()
        {
            SetDurations(0.125f * 0.25f);
        }
    }
}
