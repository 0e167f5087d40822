/*
 * Defines the request and response of a UPS rate lookup and a SOAP client for it. The request
 * carries two addresses and a weight. GetRates sends it as the document-style GetRates call in the
 * urn:M3UPS namespace, posts it to the URL taken from the M3UpsServiceUrl setting when the client
 * is built, and returns the reply as a list of rates.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using SelviNex.Common;

namespace SelviNex.M3ServicesLib.M3UPS
{
    public class M3UpsRateRequest
    {
        public Address ShipFromAddress { get; set; }
        public Address ShipToAddress { get; set; }
        public decimal Weight { get; set; }
    }

    public class M3UpsRateResponse
    {
        public List<Rate> Rates { get; set; } = new List<Rate>();
    }

    // SOAP client of the UPS rate service at the address that App.config names
    [WebServiceBinding(Namespace = "urn:M3UPS")]
    public class M3UpsService : SoapHttpClientProtocol
    {
        public M3UpsService()
        {
            Url = ConfigurationManager.AppSettings["M3UpsServiceUrl"];
        }

        [SoapDocumentMethod("urn:M3UPS/GetRates", RequestNamespace = "urn:M3UPS", ResponseNamespace = "urn:M3UPS")]
        public M3UpsRateResponse GetRates(M3UpsRateRequest rateReq)
        {
            // The return value is element 0 of what Invoke decodes, and a SOAP fault is thrown as
            // a SoapException instead.
            return (M3UpsRateResponse)Invoke("GetRates", new object[] { rateReq })[0];
        }
    }
}
