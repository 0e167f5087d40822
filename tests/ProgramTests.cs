/*
 * Runs the built program in its own mono process and checks its output and exit codes. FreePort
 * and RunProgram are shared with the other test classes. Those classes use FreePort to get
 * listener ports and RunProgram to run the rate providers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SelviNex.M3Services.Tests
{
    public class ProgramTests
    {
        internal static readonly string ProgramPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "M3Services.exe");

        // a loopback port that nothing listens on now
        internal static int FreePort()
        {
            // Binding port 0 lets the system pick a free port. Stopping the listener releases it,
            // so another process could still take it before the caller binds.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        // runs M3Services.exe under mono on a request file, as a user would, with the settings it ships with
        internal static int RunProgram(string provider, string request, out string output)
        {
            string reqFile = Path.GetTempFileName();
            File.WriteAllText(reqFile, request);
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", ProgramPath, provider, reqFile));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process program = Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit so that a full pipe cannot
                // leave both processes waiting on each other.
                output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                File.Delete(reqFile);
                return program.ExitCode;
            }
        }

        [Fact]
        public void PrintsTheResultAndExitsOneWhenTheProviderFailsAndTwoForAnUnknownProvider()
        {
            // Nothing listens on this port, so the GET cannot connect. The provider reports -1 and
            // Main exits with 1.
            string request = string.Format("<M3HttpRequest><Method>GET</Method><UrlString>http://localhost:{0}/</UrlString></M3HttpRequest>", FreePort());
            string output;

            Assert.Equal(1, RunProgram("Http", request, out output));
            Assert.Contains("<Code>-1</Code>", output);
            Assert.Equal(2, RunProgram("Nope", request, out output));
        }
    }
}
