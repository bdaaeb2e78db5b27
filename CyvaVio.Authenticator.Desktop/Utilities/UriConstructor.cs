/*
 * Builds a URL string from a base URL, an optional relative path and query parameters, set through
 * chained setters. The parts are joined with single slashes when ToString is called. Values are
 * appended as given, without URL encoding, in the dictionary's enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyvaVio.Authenticator.Desktop.Utilities
{
    public class UriConstructor
    {
        const char PathSeparator = '/';
        const char QuerySeparator = '?';
        const char QueryParameterSeparator = '&';
        const char KeyValueSeparator = '=';

        string _baseUrl = string.Empty;
        string _relativePath = string.Empty;
        /// <summary>
        /// Setting a key again overwrites its earlier value.
        /// </summary>
        readonly IDictionary<string, string> _queryParams = new Dictionary<string, string>();

        public UriConstructor( string baseUrl )
        {
            this.SetBaseUrl( baseUrl );
        }

        public UriConstructor SetBaseUrl( string baseUrl )
        {
            Constraint.ThrowIfNullOrEmpty( baseUrl, nameof( baseUrl ) );

            this._baseUrl = baseUrl.TrimEnd( PathSeparator );
            return this;
        }

        public UriConstructor SetRelativePath( string relativePath )
        {
            // Slashes are trimmed from both ends. A path that is empty after trimming adds
            // nothing.
            this._relativePath = relativePath.Trim( PathSeparator );
            return this;
        }

        public UriConstructor SetQueryParams( IEnumerable<KeyValuePair<string, string>> queryParams )
        {
            Constraint.ThrowIfNull( queryParams, nameof( queryParams ) );

            foreach( var queryParam in queryParams )
            {
                this.SetQueryParam( queryParam.Key, queryParam.Value );
            }

            return this;
        }

        public UriConstructor SetQueryParam( string key, string value )
        {
            Constraint.ThrowIfNullOrEmpty( key, nameof( key ) );
            // Keys and values must both be non-empty, so a parameter can't be set with an empty
            // value.
            Constraint.ThrowIfNullOrEmpty( value, nameof( value ) );

            this._queryParams[ key ] = value;

            return this;
        }

        public override string ToString()
        {
            // The URL is rebuilt on every call, so later setter calls change the next result.
            return this.Build();
        }

        private string Build()
        {
            StringBuilder uri = new StringBuilder( _baseUrl );

            this.AddRelativePath( uri );
            this.AddQueryParams( uri );

            return uri.ToString();
        }

        private void AddRelativePath( StringBuilder uri )
        {
            if( !string.IsNullOrEmpty( this._relativePath ) )
            {
                uri.Append( PathSeparator ).Append( _relativePath );
            }
        }

        private void AddQueryParams( StringBuilder uri )
        {
            if( _queryParams.Count > 0 )
            {
                uri.Append( QuerySeparator );

                foreach( var kvp in _queryParams )
                {
                   // Every pair ends with "&". For example, {a=1, b=2} first gives "?a=1&b=2&".
                   uri.Append( kvp.Key ).Append( KeyValueSeparator ).Append( kvp.Value ).Append( QueryParameterSeparator );
                }

                // This drops that trailing "&", giving "?a=1&b=2".
                RemoveLastSeparator( uri );
            }
        }

        private static void RemoveLastSeparator( StringBuilder uri )
        {
            if( uri[ uri.Length - 1 ] == QueryParameterSeparator )
                uri.Length--;
        }
    }
}
