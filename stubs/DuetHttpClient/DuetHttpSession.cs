// Stand-in for DuetHttpClient.DuetHttpSession and DuetHttpOptions of the DuetHttpClient package
// (not served). The printer behind it is a host that is not reached from here: every connection
// attempt fails, as it does when no printer answers at the address.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DuetHttpClient
{
    /// <summary>
    /// Options of a printer session; the password is sent when the session opens.
    /// </summary>
    public class DuetHttpOptions
    {
        public string Password { get; set; }
    }

    /// <summary>
    /// A session with a printer over HTTP.
    /// </summary>
    public sealed class DuetHttpSession
    {
        private DuetHttpSession() { }

        /// <summary>
        /// Opens a session with the printer at baseUri; no printer is reachable here, so this fails.
        /// </summary>
        public static Task<DuetHttpSession> ConnectAsync(Uri baseUri, DuetHttpOptions options = null, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(baseUri);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromException<DuetHttpSession>(new HttpRequestException($"No printer answers at {baseUri}."));
        }

        /// <summary>
        /// Uploads a file to the printer's storage under the given name.
        /// </summary>
        public Task Upload(string filename, Stream content, DateTime? lastModified = null, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(content);
            return Task.FromException(new HttpRequestException($"No printer session for {filename}."));
        }
    }
}
