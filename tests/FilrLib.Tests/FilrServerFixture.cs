/*
 * Runs the Python Filr server script as a child process and puts its certificate into the current
 * user's trust store so the client accepts the server. It then connects a client the way a caller
 * would. xUnit builds one fixture for each test class, so every test in that class shares this
 * server, its data and this client. Dispose undoes the setup in reverse order: it removes the
 * certificate and then stops the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using FilrRestLib;

namespace FilrLib.Tests
{
    /// <summary>
    /// Starts the stand-in Filr server, trusts its certificate and connects a client to it as a caller does.
    /// </summary>
    public sealed class FilrServerFixture : IDisposable
    {
        public const string User = "alice";
        public const string Password = "alice-pass";

        private readonly Process server;
        private readonly X509Certificate2 certificate;

        public FilrServerFixture()
        {
            string certificatePath;
            // The server has to start first, because the certificate path comes from the server's
            // first line of output.
            server = StartServer(out Port, out certificatePath);
            certificate = new X509Certificate2(certificatePath);
            // The store is named by the client's own constant, so the client finds this
            // certificate when it validates the server; Dispose removes the same object again.
            using (var store = new X509Store(WebServiceClient.CERTIFICATE_TRUST_STORE_NAME, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
            // If the client reports an account reset, this flag records it, so a test can check
            // that a trusted connection never caused one.
            Client = Connect(Port, User, Password, () => AccountResetCalled = true);
        }

        public readonly ushort Port;

        public WebServiceClient Client { get; private set; }

        public bool AccountResetCalled { get; private set; }

        public static string SeedFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(ServerScript()), "seed", "files", name);
        }

        public static WebServiceClient Connect(ushort port, string user, string password, Action accountReset)
        {
            // Turns the Action into the Func-style callback the client takes, and it always
            // returns true after the action runs.
            var client = new WebServiceClient(() => { accountReset(); return true; });
            client.initializeProxy("localhost", port);
            client.initializeClient("localhost", port, user, password, "token");
            return client;
        }

        /// <summary>
        /// Starts filr_server.py on a free port and waits for its ready line.
        /// </summary>
        public static Process StartServer(out ushort port, out string certificatePath)
        {
            // Port 0 lets the operating system choose a free port, and the server reports which
            // port it got.
            var info = new ProcessStartInfo("python3", "\"" + ServerScript() + "\" --port 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var process = Process.Start(info);
            // Redirected stderr is read and thrown away, so a full error pipe cannot block the
            // child process.
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            // The first line has the form "certificate: <path>", and the prefix is cut off by its
            // length.
            certificatePath = process.StandardOutput.ReadLine().Substring("certificate: ".Length);
            string ready = process.StandardOutput.ReadLine();
            port = ushort.Parse(ready.Substring(ready.LastIndexOf(':') + 1).Replace("/rest", ""));
            return process;
        }

        private static string ServerScript()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders from the test binaries until one holds the script; if none
            // does, Parent eventually returns null and the loop throws.
            while (!File.Exists(Path.Combine(folder.FullName, "stubs", "filr-server", "filr_server.py")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "stubs", "filr-server", "filr_server.py");
        }

        public void Dispose()
        {
            using (var store = new X509Store(WebServiceClient.CERTIFICATE_TRUST_STORE_NAME, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }
            // The process is killed only after the certificate is removed, and WaitForExit makes
            // sure it is gone before the next fixture starts.
            server.Kill();
            server.WaitForExit();
        }
    }
}
