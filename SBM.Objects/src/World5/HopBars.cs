/*
 * Keeps two bars stretched between their start and end markers in the editor. While the object is
 * selected and LengthMatchBars is on, each bar moves to its start marker, aims its up axis at the
 * end marker and sets its Y scale to the marker distance. For example, start (0,0,0) and end
 * (0,3,4) give a Y scale of 5.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace SBM.Objects.World5
{
    [ExecuteInEditMode]
    public class HopBars : MonoBehaviour
    {
        [Header("Bar scaling")]
        [SerializeField] private bool LengthMatchBars = true;
        
        [Header("Components")]
        [SerializeField] private Transform Bar_Front;
        [SerializeField] private Transform Bar_Rear;
        [SerializeField] private Transform BarFront_Start;
        [SerializeField] private Transform BarFront_End;
        [SerializeField] private Transform BarRear_Start;
        [SerializeField] private Transform BarRear_End;

        private void OnDrawGizmosSelected()
        {
            if (!LengthMatchBars) { return; }
            
            Bar_Front.position = BarFront_Start.position;
            Bar_Front.up = (BarFront_End.position - BarFront_Start.position).normalized;
            Bar_Front.localScale = new Vector3(1, Vector3.Distance(BarFront_Start.position, BarFront_End.position), 1);

            Bar_Rear.position = BarRear_Start.position;
            Bar_Rear.up = (BarRear_End.position - BarRear_Start.position).normalized;
            Bar_Rear.localScale = new Vector3(1, Vector3.Distance(BarRear_Start.position, BarRear_End.position), 1);
        }
    }
}
