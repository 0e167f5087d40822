/*
 * Runs a generic HTTP call described by an XML request and captures the decoded response text.
 * ProcessRequest deserializes the XML into an M3HttpRequest and builds a URL with encoded query
 * parameters. It maps a fixed set of header names onto HttpWebRequest properties and adds the rest
 * as raw headers, then writes any post body as UTF-8. It reads the response, decompressing Brotli
 * when the response advertises it, and stores the text in the inherited ResponseText. The returned
 * ResultVersion1 is changed only on failure: Code -1, a prefixed message, and the server's error
 * body when one came back.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using SelviNex.M3Utils;
using BrotliSharpLib;

namespace SelviNex.M3Services
{
    class ProviderXmlHttp : ProviderXml
    {
        /// <summary>
        /// These are compared against the upper-cased header name. The first seven are restricted
        /// headers on HttpWebRequest, so they are set through its properties, because Headers.Add
        /// rejects them.
        /// </summary>
        private const string HDR_CONTENT_TYPE = "CONTENT-TYPE";
        private const string HDR_CONTENT_LENGTH = "CONTENT-LENGTH";
        private const string HDR_USER_AGENT = "USER-AGENT";
        private const string HDR_ACCEPT = "ACCEPT";
        private const string HDR_CONNECTION = "CONNECTION";
        private const string HDR_KEEP_ALIVE = "KEEP-ALIVE";
        private const string HDR_HOST = "HOST";
        private const string HDR_DATE = "DATE";

        public override ResultBase ProcessRequest(string reqXml)
        {
            ResultVersion1 result = new ResultVersion1();
            ResponseXml = "";

            try
            {
                // make sure Tls12 is an allowed protocol, if needed
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // deserialize the request xml to a request object
                StringReader sr = new StringReader(reqXml);
                XmlSerializer xsHttpReq = new XmlSerializer(typeof(M3HttpRequest));
                M3HttpRequest httpReq = xsHttpReq.Deserialize(sr) as M3HttpRequest;
                // Upper-casing lets a request say "post" or "Post" and still send "POST".
                string HttpMethod = httpReq.Method.ToUpper();
                AppLog.WriteEntry(AppLog.EType.All, httpReq.UrlString, string.Format("ProviderXmlHttp.ProcessRequest: {0}", HttpMethod));

                // determine url with encoded parameters
                StringBuilder HttpUri = new StringBuilder(System.Web.HttpUtility.UrlPathEncode(httpReq.UrlString));
                // The first parameter is joined with "?" and later ones with "&". For example, a=1
                // and b="x y" append "?a=1&b=x+y", since UrlEncode turns a space into "+".
                string HttpDelimiter = "?";
                foreach (NVPair nvp in httpReq.Parameters)
                {
                    HttpUri.Append(string.Format("{0}{1}={2}", HttpDelimiter, System.Web.HttpUtility.UrlEncode(nvp.Name), System.Web.HttpUtility.UrlEncode(nvp.Value)));
                    HttpDelimiter = "&";
                }

                // set up request
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(HttpUri.ToString());
                httpRequest.Method = HttpMethod;
                // A client certificate is loaded from the file only when a path is given.
                if (!string.IsNullOrWhiteSpace(httpReq.X509CertPath))
                {
                    X509Certificate certificate = X509Certificate.CreateFromCertFile(httpReq.X509CertPath);
                    httpRequest.ClientCertificates.Add(certificate);
                }

                // process the request headers
                foreach (NVPair nvp in httpReq.Headers)
                {
                    // check if this is a web client known header
                    string HeaderName = nvp.Name.ToUpper();
                    if (string.Compare(HeaderName, HDR_CONTENT_TYPE, true) == 0)
                    {
                        httpRequest.ContentType = nvp.Value;
                    }
                    else if (string.Compare(HeaderName, HDR_CONTENT_LENGTH, true) == 0)
                    {
                        // length is computed at post time
                    }
                    else if (string.Compare(HeaderName, HDR_USER_AGENT, true) == 0)
                    {
                        httpRequest.UserAgent = nvp.Value;
                    }
                    else if (string.Compare(HeaderName, HDR_ACCEPT, true) == 0)
                    {
                        httpRequest.Accept = nvp.Value;
                    }
                    else if (string.Compare(HeaderName, HDR_CONNECTION, true) == 0)
                    {
                        // Only a Connection value of "keep-alive", in any case, sets KeepAlive.
                        // Any other value is ignored and the request keeps its default.
                        if (string.Compare(nvp.Value.ToUpper(), HDR_KEEP_ALIVE) == 0)
                        {
                            httpRequest.KeepAlive = true;
                        }
                    }
                    else if (string.Compare(HeaderName, HDR_HOST, true) == 0)
                    {
                        httpRequest.Host = nvp.Value;
                    }
                    else if (string.Compare(HeaderName, HDR_DATE, true) == 0)
                    {
                        // DateTime.Parse throws on text it cannot read, and that aborts the whole
                        // request through the outer catch.
                        DateTime reqDate = DateTime.Parse(nvp.Value);
                        httpRequest.Date = reqDate;
                    }
                    else
                    {
                        // Headers not handled above are passed through under their original names.
                        httpRequest.Headers.Add(nvp.Name, nvp.Value);
                    }
                }

                string HttpPostData = httpReq.PostData;
                // A body is written only for non-empty post data. ContentLength counts UTF-8
                // bytes, not characters, so "é" counts as 2. It must be set before
                // GetRequestStream, which is why the Content-Length header was skipped above.
                if (!string.IsNullOrEmpty(HttpPostData))
                {
                    byte[] PostData = Encoding.UTF8.GetBytes(HttpPostData);
                    httpRequest.ContentLength = PostData.Length;
                    Stream PostStream = httpRequest.GetRequestStream();
                    PostStream.Write(PostData, 0, PostData.Length);
                    PostStream.Close();
                }

                // get response and serialize the response content
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                Stream rawReceiveStream = httpResponse.GetResponseStream();
                string ContentEncoding = httpResponse.Headers["Content-Encoding"];

                // attempt to use brotli if indicated in response headers
                Stream receiveStream = rawReceiveStream;
                // This is a substring test, so any Content-Encoding containing "br" selects Brotli
                // decompression.
                if (!string.IsNullOrEmpty(ContentEncoding) && ContentEncoding.ToLower().Contains("br"))
                {
                    receiveStream = new BrotliStream(rawReceiveStream, System.IO.Compression.CompressionMode.Decompress);
                }

                // default to UTS8
                Encoding encode = Encoding.UTF8;
                // CharacterSet comes from the response Content-Type. If GetEncoding does not know
                // the name, it throws, and the code falls back to UTF-8.
                if (!string.IsNullOrEmpty(httpResponse.CharacterSet))
                {
                    try
                    {
                        encode = Encoding.GetEncoding(httpResponse.CharacterSet);
                    }
                    catch
                    {
                        // we'll just rely on the default encoding...
                    }
                }

                using (StreamReader readStream = new StreamReader(receiveStream, encode))
                {
                    // The body goes to ResponseText, and ResponseXml stays empty for this
                    // provider.
                    ResponseText = readStream.ReadToEnd();
                }
                httpResponse.Close();

                // pass the response xml back to the responder
            }
            catch (Exception ex)
            {
                result.Code = -1;
                result.Message = string.Format("ProviderXmlHttp.ProcessRequest: {0}", ex.Message);
                // A WebException carries a Response when the server answered with an error status.
                // That body is read as UTF-8 without Brotli decoding and returned in Content.
                if (ex is WebException)
                {
                    WebException httpEx = (WebException)ex;
                    if (httpEx.Response != null)
                    {
                        // read web exception response
                        WebResponse httpResponse = httpEx.Response;
                        StreamReader readStream = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8);
                        result.Content = readStream.ReadToEnd();
                        httpResponse.Close();
                        readStream.Close();
                    }
                }
            }
            // On success, the result is returned exactly as constructed.
            return result;
        }
    }
}
