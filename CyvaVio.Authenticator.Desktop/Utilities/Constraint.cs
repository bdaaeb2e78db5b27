/*
 * Argument guards that throw on null or empty input, and matching checks that return a bool
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyvaVio.Authenticator.Desktop.Utilities
{
    static class Constraint
    {
        internal static void ThrowIfNull<T>( T argument, string argumentName ) where T : class
        {
            if( argument == null )
            {
                throw new ArgumentNullException( "An argument " + argumentName + " must not be null." );
            }
        }

        internal static void ThrowIfEmpty<T>( IEnumerable<T> argument, string argumentName )
        {
            if( IsEmpty( argument ) )
            {
                throw new ArgumentException( "An argument " + argumentName + " must not be empty." );
            }
        }

        internal static void ThrowIfNullOrEmpty<T>( IEnumerable<T> argument, string argumentName )
        {
            Constraint.ThrowIfNull( argument, argumentName );
            Constraint.ThrowIfEmpty( argument, argumentName );
        }

        internal static bool IsNullOrEmpty<T>( IEnumerable<T> argument )
        {
            // Null is tested first, so IsEmpty is only reached with a non-null argument.
            return argument is null || IsEmpty( argument );
        }

        internal static bool IsEmpty<T>( IEnumerable<T> argument )
        {
            // Any() throws on null, so a caller of IsEmpty or ThrowIfEmpty must pass a non-null
            // argument. A string counts its characters, so "" is empty.
            return !argument.Any();
        }
    }
}
