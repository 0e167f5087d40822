/*
 * Runs one request from the command line. The first argument picks a provider and the second names
 * a file, whose text goes to that provider. The result is printed as ResultVersion1 XML, followed
 * by the provider's response text. The exit code is 0 when the result code is 0, 1 for any other
 * result code, and 2 for a wrong argument count or an unknown provider.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SelviNex.M3Services
{
    // the responder: hands one request file to the named provider and writes its result and response
    class Program
    {
        static int Main(string[] args)
        {
            ProviderXml provider = null;
            if (args.Length == 2)
            {
                switch (args[0])
                {
                    case "Http": provider = new ProviderXmlHttp(); break;
                    case "FedExRate": provider = new ProviderXmlFedExRate(); break;
                    case "UpsRate": provider = new ProviderXmlUpsRate(); break;
                }
            }
            if (provider == null)
            {
                Console.Error.WriteLine("usage: M3Services <Http|FedExRate|UpsRate> <request.xml>");
                return 2;
            }

            // A missing or unreadable request file throws here, before anything is written to
            // standard output.
            ResultBase result = provider.ProcessRequest(File.ReadAllText(args[1]));
            new XmlSerializer(typeof(ResultVersion1)).Serialize(Console.Out, result);
            Console.WriteLine();
            Console.WriteLine(provider.ResponseXml);
            return result.Code == 0 ? 0 : 1;
        }
    }
}
