using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace QuareFen.Account.Login
{
    /// <summary>
    /// Validates an email address and normalizes it to the form that is sent to the backend.
    /// </summary>
    public static partial class EmailAddress
    {
        /// <summary>
        /// Applied only after <see cref="DomainPart"/> converts the domain to ASCII.
        /// </summary>
        [GeneratedRegex(
            @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*" +
            @"@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
            RegexOptions.IgnoreCase,
            250)]
        private static partial Regex WellFormedAddress();

        // The `@` plus every character after it.
        [GeneratedRegex("(@)(.+)$", RegexOptions.None, 200)]
        private static partial Regex DomainPart();

        /// <summary>
        /// Matches an address against the permissibility definition, converting the domain to ASCII first.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> when the address is well-formed; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool IsWellFormed(string email)
        {
            // Empty reads as nothing to sign in with, not as a proven error.
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }

            // A domain that cannot be converted to ASCII fails here, so the pattern only ever sees
            // ASCII domains.
            if (!TryConvertDomainToAscii(email, out string normalized))
            {
                return false;
            }

            try
            {
                // The pattern is bounded by a 250 ms timeout, so a pathological input ends in the
                // catch below instead of hanging.
                return WellFormedAddress().IsMatch(normalized);
            }
            catch (RegexMatchTimeoutException)
            {
                // A timeout proves nothing either way.
                return false;
            }
        }

        /// <summary>
        /// Ascii-encodes the Unicode domain before the address is matched and sent; the local
        /// part is left as typed.
        /// </summary>
        private static bool TryConvertDomainToAscii(string email, out string normalized)
        {
            // Set from inside the replacement callback, because Replace cannot report a conversion
            // failure itself.
            var isConvertible = true;

            try
            {
                // Only the first `@` starts the match, and `.+` runs to the end, so a second `@`
                // stays inside the domain and makes the conversion or the match fail.
                normalized = DomainPart().Replace(email, match =>
                {
                    // One mapping per match, built inside the callback; with a single match this
                    // costs one instance per call.
                    var mapping = new IdnMapping();
                    var domain = match.Groups[2].Value;
                    try
                    {
                        // An already-ASCII domain passes through unchanged; an invalid label
                        // throws ArgumentException.
                        domain = mapping.GetAscii(domain);
                    }
                    catch (ArgumentException)
                    {
                        isConvertible = false;
                    }
                    // On failure the original domain is kept, so normalized still holds a usable
                    // string even when false is returned.
                    return match.Groups[1].Value + domain;
                });
            }
            catch (RegexMatchTimeoutException)
            {
                // The address as typed stands in for the normalized one.
                normalized = email;
                // A timeout reports not convertible, which IsWellFormed reads as not well-formed.
                return false;
            }

            return isConvertible;
        }
    }
}
