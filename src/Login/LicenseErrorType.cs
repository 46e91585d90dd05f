/*
 * Lists the outcomes a license check can report, separating an invalid license or API key from
 * rate limiting, lost connectivity and server faults.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace teltaVik.Login
{
    /// <summary>
    /// Result of license validation
    /// </summary>
    public enum LicenseErrorType
    {
        None,
        InvalidLicense,
        RateLimited,
        NoInternet,
        ServerError,
        InvalidApiKey
    }
}
