/*
 * Defines the request and response of a FedEx rate lookup and a SOAP client that sends one to get
 * the other. The request carries the ship-from and ship-to addresses and a weight. GetRates sends
 * it as the document-style GetRates call in the urn:M3FedEx namespace, posts it to the URL taken
 * from configuration, and returns the reply as a response holding a list of rates.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using SelviNex.Common;

namespace SelviNex.M3ServicesLib.M3FedEx
{
    public class M3FedExRateRequest
    {
        public Address ShipFromAddress { get; set; }
        public Address ShipToAddress { get; set; }
        public decimal Weight { get; set; }
    }

    public class M3FedExRateResponse
    {
        public List<Rate> Rates { get; set; } = new List<Rate>();
    }

    // SOAP client of the FedEx rate service at the address that App.config names
    [WebServiceBinding(Namespace = "urn:M3FedEx")]
    public class M3FedExService : SoapHttpClientProtocol
    {
        public M3FedExService()
        {
            // The URL is read once, when the client is built; a key missing from the appSettings
            // gives null here.
            Url = ConfigurationManager.AppSettings["M3FedExServiceUrl"];
        }

        [SoapDocumentMethod("urn:M3FedEx/GetRates", RequestNamespace = "urn:M3FedEx", ResponseNamespace = "urn:M3FedEx")]
        public M3FedExRateResponse GetRates(M3FedExRateRequest rateReq)
        {
            // Invoke returns the decoded results in order, with the return value at index 0. A
            // SOAP fault from the service is thrown here as a SoapException rather than returned
            // as a response.
            return (M3FedExRateResponse)Invoke("GetRates", new object[] { rateReq })[0];
        }
    }
}
