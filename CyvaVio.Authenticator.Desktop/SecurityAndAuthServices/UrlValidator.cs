/*
 * Accepts a URL only if it is absolute, uses http or https, and its host is the expected domain or
 * a subdomain of it. Anything else throws an ArgumentException with a message meant for the user.
 */
namespace CyvaVio.Authenticator.Desktop.SecurityAndAuthServices
{
    using System;

    public static class UrlValidator
    {
        public static string GetValidatedUrl(string uriString, string expectedDomain)
        {
            if (Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri))
            {
                if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && IsDomainCorrect(uri, expectedDomain))
                {
                    // Gives back the input as written, not a normalized form of it.
                    return uri.OriginalString;
                }
            }
            
            throw new ArgumentException("There is a problem with the sign-in link. Try again, or contact Support if the issue continues.");
        }

        private static bool IsDomainCorrect(Uri uri, string expectedDomain)
        {
            // Leading dots are trimmed, so ".example.com" and "example.com" behave alike. The "."
            // added before EndsWith stops "badexample.com" from matching "example.com".
            var domain = expectedDomain.TrimStart( '.' );
            return uri.Host.Equals( domain, StringComparison.OrdinalIgnoreCase )
                || uri.Host.EndsWith( "." + domain, StringComparison.OrdinalIgnoreCase );
        }
    }
}
