/*
 * Exception that carries only a message, passed on to the base Exception.
 */
using System;

namespace Talvenor.Common
{
    public class TalvenorValidationException : Exception
    {
        public TalvenorValidationException(string message) : base(message) { }
    }
}
