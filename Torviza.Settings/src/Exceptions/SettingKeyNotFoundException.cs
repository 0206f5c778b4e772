/*
 * A second internal exception type, separate from InvalidSettingException, whose constructors
 * likewise forward an optional message and inner cause to Exception.
 */
using System;

namespace Torviza.Settings.Exceptions
{
    class SettingKeyNotFoundException : Exception
    {
        public SettingKeyNotFoundException() { }

        public SettingKeyNotFoundException(string message) : base(message) { }

        public SettingKeyNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
