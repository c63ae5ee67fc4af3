/*
 * Signals bad command-line input; Run catches it and returns 1.
 */
using System;

namespace Privobex.Consolation
{
    public sealed class ConsoleArgumentException : Exception
    {
        public ConsoleArgumentException(string message)
            : base(message)
        {
        }
    }
}
