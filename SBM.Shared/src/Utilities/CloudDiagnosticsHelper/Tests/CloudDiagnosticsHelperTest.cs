/*
 * An inspector-driven check: when throwExc is ticked, Update clears it and passes each enabled
 * collider field to the null inspector, together with the field's name, a number and a label.
 */
using UnityEngine;
using SBM.Shared.Utilities.CloudDiagnosticsHelper;

namespace SBM.Shared.Utilities.CloudDiagnosticsHelper.Tests
{
    public class CloudDiagnosticsHelperTest : MonoBehaviour
    {
        [SerializeField]
        bool throwExc = false;

        [SerializeField]
        bool checkA = false, checkB = false;

        [SerializeField]
        Collider nullCheckA, nullCheckB;

        private void Update()
        {
            // Update stays idle until the toggle is set, and clearing it makes each tick run once.
            if (!throwExc)
                return;

            throwExc = false;

            if (checkA)
                CloudDiagnostics.ExceptionPinpointer.InspectIfNull(nullCheckA, nameof(nullCheckA), 22, "ISSUE #998");

            if (checkB)
                CloudDiagnostics.ExceptionPinpointer.InspectIfNull(nullCheckB, nameof(nullCheckB), 25, "ISSUE #999");
        }
    }
}
