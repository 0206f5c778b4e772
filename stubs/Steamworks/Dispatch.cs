// Stand-in for Facepunch.Steamworks' Dispatch: where exceptions thrown by callbacks go.
using System;

namespace Steamworks
{
    public static partial class Dispatch
    {
        public static Action<Exception> OnException;
    }
}
