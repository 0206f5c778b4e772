// Stand-in for Unity Analytics' ConsentCheckException.
using System;

namespace Unity.Services.Analytics
{
    public partial class ConsentCheckException : Exception
    {
        public string Reason => Message;
    }
}
