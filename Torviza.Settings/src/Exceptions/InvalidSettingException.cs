/*
 * An internal exception type whose three constructors pass an optional message and inner exception
 * straight to the base Exception.
 */
using System;

namespace Torviza.Settings.Exceptions
{
    class InvalidSettingException : Exception
    {
        public InvalidSettingException() { }
        public InvalidSettingException(string message) : base(message) { }
        public InvalidSettingException(string message, Exception inner) : base(message, inner) { }
    }
}
