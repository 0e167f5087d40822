/*
 * Tests the HTTP provider against an HttpListener in the same process, on a free loopback port.
 * Each test first starts Answer, which accepts one request on a background task and stores what
 * the server saw in fields. Call then builds the M3HttpRequest XML and runs the provider. It waits
 * for the server task before the test reads those fields. xUnit makes a new instance for each test
 * and disposes it, so each test gets its own listener and port.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BrotliSharpLib;
using Xunit;

namespace SelviNex.M3Services.Tests
{
    public class ProviderXmlHttpTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string url;
        string seenUrl, seenHeader, seenContentType, seenBody;

        public ProviderXmlHttpTests()
        {
            url = string.Format("http://localhost:{0}/", ProgramTests.FreePort());
            listener.Prefixes.Add(url);
            listener.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        // answers the next request with status and body, keeping what the server saw
        Task Answer(int status, byte[] body, string contentEncoding = null)
        {
            return Task.Run(() =>
            {
                // Only one request is taken. If the provider sent none, this task would stay
                // blocked, and Call would give up after its ten-second wait.
                HttpListenerContext ctx = listener.GetContext();
                seenUrl = ctx.Request.RawUrl;
                seenHeader = ctx.Request.Headers["X-Custom"];
                seenContentType = ctx.Request.ContentType;
                seenBody = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                ctx.Response.StatusCode = status;
                if (contentEncoding != null)
                {
                    ctx.Response.AddHeader("Content-Encoding", contentEncoding);
                }
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
        }

        ResultBase Call(ProviderXml provider, Task server, string method, string path, string more = "")
        {
            ResultBase result = provider.ProcessRequest(string.Format(
                "<M3HttpRequest><Method>{0}</Method><UrlString>{1}{2}</UrlString>{3}</M3HttpRequest>", method, url, path, more));
            // The task ends only once the reply has been sent, so it is awaited after the provider
            // returns. A timeout is not checked and would show only as fields left unset.
            server.Wait(10000);
            return result;
        }

        [Fact]
        public void GetSendsEncodedParametersAndHeadersAndReturnsTheBody()
        {
            ProviderXmlHttp provider = new ProviderXmlHttp();
            ResultBase result = Call(provider, Answer(200, Encoding.UTF8.GetBytes("hello")), "get", "echo",
                "<Parameters><NVPair><Name>a b</Name><Value>1&amp;2</Value></NVPair><NVPair><Name>c</Name><Value>d/e</Value></NVPair></Parameters>" +
                "<Headers><NVPair><Name>X-Custom</Name><Value>yes</Value></NVPair></Headers>");

            Assert.Equal(0, result.Code);
            Assert.Equal("hello", provider.ResponseXml);
            // A worked example of the encoding: "a b" becomes a+b, the value 1&2 (written &amp; in
            // the XML) becomes 1%262, and d/e becomes d%2fe. The pairs are joined with & after a ?
            // on the path. The lowercase method "get" also succeeds.
            Assert.Equal("/echo?a+b=1%262&c=d%2fe", seenUrl);
            Assert.Equal("yes", seenHeader);
        }

        [Fact]
        public void PostSendsTheDataWithItsContentType()
        {
            ResultBase result = Call(new ProviderXmlHttp(), Answer(200, new byte[0]), "POST", "post",
                "<Headers><NVPair><Name>Content-Type</Name><Value>text/plain</Value></NVPair></Headers><PostData>name=value</PostData>");

            Assert.Equal(0, result.Code);
            // A Content-Type given among the request's headers reaches the server as the content
            // type of the posted body.
            Assert.Equal("text/plain", seenContentType);
            Assert.Equal("name=value", seenBody);
        }

        [Fact]
        public void BrotliAnswerIsDecoded()
        {
            byte[] plain = Encoding.UTF8.GetBytes("squeezed and back");
            ProviderXmlHttp provider = new ProviderXmlHttp();
            // The reply body is Brotli-compressed and marked with Content-Encoding br, so the
            // provider must decode it to give back the plain text.
            Call(provider, Answer(200, Brotli.CompressBuffer(plain, 0, plain.Length), "br"), "GET", "br");

            Assert.Equal("squeezed and back", provider.ResponseXml);
        }

        [Fact]
        public void HttpErrorGivesCodeMinusOneAndTheErrorBody()
        {
            ResultBase result = Call(new ProviderXmlHttp(), Answer(404, Encoding.UTF8.GetBytes("no such page")), "GET", "missing");

            Assert.Equal(-1, result.Code);
            // An error status still gives code -1 with the status number in Message, and the
            // server's error page is kept in Content.
            Assert.Contains("404", result.Message);
            Assert.Equal("no such page", result.Content);
        }
    }
}
