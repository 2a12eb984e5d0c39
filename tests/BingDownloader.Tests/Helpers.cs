using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace BingDownloader.Tests
{
    /// <summary>
    /// The stand-in for the Bing sites, started once in this process and reached through
    /// http_proxy. Its port is the one that the tests' App.config names for VersionURL.
    /// </summary>
    static class Stand
    {
        internal const int Port = 8089;

        static Stand()
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
            BingStub.Program.Start(Port, "1.0.0.0");
        }

        /// <summary>
        /// The first call runs the static constructor, which starts the stand-in.
        /// </summary>
        internal static void Start()
        {
        }

        /// <summary>
        /// Answers one request on localhost, which the proxy passes by, or one sent to it as a
        /// proxy, with the status and body, after calling answering when it is given.
        /// </summary>
        internal static string Serve(int status, string body, Action answering = null)
        {
            int port = FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            listener.BeginGetContext(result =>
            {
                HttpListenerResponse response = listener.EndGetContext(result).Response;
                answering?.Invoke();
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                response.StatusCode = status;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }, null);
            return "http://localhost:" + port + "/";
        }

        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Pumps the UI thread's messages until done gives true or 30 seconds have passed.
        /// </summary>
        internal static void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// Runs a class's tests in the order they are declared, which is the order of their metadata tokens.
    /// </summary>
    public class InDeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(testCase => ((IReflectionMethodInfo)testCase.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }
}
