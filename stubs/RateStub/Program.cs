// Stand-in for the FedEx and UPS rate web services, which can't be had here: answers the SOAP call
// GetRates on a localhost prefix with one rate a service, each charge computed from the request's weight.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace RateStub
{
    public static class Program
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        // usage: RateStub [prefix], by default the address of src/App.config
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://localhost:8089/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.Error.WriteLine("RateStub listening on {0}", prefix);
            new Thread(() =>
            {
                while (true)
                {
                    Answer(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext ctx)
        {
            XmlDocument call = new XmlDocument();
            call.Load(ctx.Request.InputStream);
            XmlElement op = (XmlElement)call.GetElementsByTagName("Body", SoapNs)[0].FirstChild;
            decimal weight = decimal.Parse(call.GetElementsByTagName("Weight", op.NamespaceURI)[0].InnerText, CultureInfo.InvariantCulture);

            StringBuilder body = new StringBuilder();
            if (weight > 0)
            {
                body.AppendFormat("<{0}Response xmlns=\"{1}\"><{0}Result><Rates>", op.LocalName, op.NamespaceURI);
                body.Append(RateXml("Ground", 5m + 1.25m * weight));
                body.Append(RateXml("Express", 15m + 2.50m * weight));
                body.AppendFormat("</Rates></{0}Result></{0}Response>", op.LocalName);
            }
            else
            {
                ctx.Response.StatusCode = 500;
                body.Append("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Invalid weight</faultstring>");
                body.AppendFormat("<detail><Error>Weight must be above zero, not {0}</Error></detail></soap:Fault>", weight);
            }

            byte[] reply = Encoding.UTF8.GetBytes(string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{0}\"><soap:Body>{1}</soap:Body></soap:Envelope>", SoapNs, body));
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            ctx.Response.Close();
        }

        static string RateXml(string service, decimal charge)
        {
            return string.Format(CultureInfo.InvariantCulture, "<Rate><Service>{0}</Service><Charge>{1}</Charge></Rate>", service, decimal.Round(charge, 2));
        }
    }
}
