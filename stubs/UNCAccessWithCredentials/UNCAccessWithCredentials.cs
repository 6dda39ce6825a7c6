// Stand-in for UNCAccessWithCredentials (a Windows "net use" login to a network share, not available here):
// a local folder needs no login and is let through when it exists; a network path (\\server\share) can't be reached.
using System;
using System.IO;

namespace UNCAccessWithCredentials
{
    public class UNCAccessWithCredentials : IDisposable
    {
        // Windows error codes: the path was not found, the network path was not found.
        private const int ErrorPathNotFound = 3;
        private const int ErrorBadNetPath = 53;

        /// <summary>The error of the last login that failed (0: none).</summary>
        public int LastError { get; private set; }

        public bool NetUseWithCredentials(string path, string user, string domain, string password)
        {
            if (path.StartsWith(@"\\") || path.StartsWith("//"))
                LastError = ErrorBadNetPath;
            else if (!Directory.Exists(path))
                LastError = ErrorPathNotFound;
            else
                LastError = 0;
            return LastError == 0;
        }

        public void Dispose()
        {
        }
    }
}
