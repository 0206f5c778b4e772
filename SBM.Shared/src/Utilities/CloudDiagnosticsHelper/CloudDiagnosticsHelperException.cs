/*
 * Exception type that carries only a message, passed to the base Exception.
 */
namespace SBM.Shared.Utilities.CloudDiagnosticsHelper
{
    public class CloudDiagnosticsHelperException : System.Exception
    {
        public CloudDiagnosticsHelperException(string info) : base(info) { }
    }
}
