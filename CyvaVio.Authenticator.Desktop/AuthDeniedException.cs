/*
 * An exception type with no members of its own; each constructor passes its optional message and
 * inner exception to Exception.
 */
using System;

namespace CyvaVio.Authenticator.Desktop
{
    [Serializable]
    public class AuthDeniedException : Exception
    {
        public AuthDeniedException()
        {

        }

        public AuthDeniedException(string message) : base(message)
        {

        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its details stay available when this
        /// one is thrown.
        /// </summary>
        public AuthDeniedException(string message, Exception inner) : base(message, inner) { }

    }
}
