using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Net;
using SelviNex.M3ServicesLib.M3FedEx;
using SelviNex.M3Utils;
using System.Web.Services.Protocols;

namespace SelviNex.M3Services
{
    class ProviderXmlFedExRate : ProviderXml
    {
        public override ResultBase ProcessRequest(string m3ReqXml)
        {
            ResultVersion1 result = new ResultVersion1();
            // Cleared before the try so that a failed call never leaves an earlier response
            // behind.
            ResponseXml = "";

            try
            {
                // make sure Tls12 is an allowed protocol, if needed
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // deserialize the request xml to a request object
                StringReader sr = new StringReader(m3ReqXml);
                XmlSerializer xsRateReq = new XmlSerializer(typeof(M3FedExRateRequest));
                // A root element that does not match the request type throws here, and any
                // exception in this block becomes Code -1 rather than propagating.
                M3FedExRateRequest rateReq = xsRateReq.Deserialize(sr) as M3FedExRateRequest;
                // Needs at least one ship-from address line. An empty list throws, and the call is
                // reported as failed.
                AppLog.WriteEntry(AppLog.EType.All, rateReq.ShipFromAddress.AddressLines[0], "ProviderXmlFedExRate.ProcessRequest");

                // call the provider method with the deserialized response object
                M3FedExRateResponse rateResp = new M3FedExService().GetRates(rateReq);

                // serialize the response object to a response xml string
                StringBuilder result_xml = new StringBuilder();
                StringWriter sw = new StringWriter(result_xml);
                XmlSerializer xsRateResp = new XmlSerializer(typeof(M3FedExRateResponse));
                xsRateResp.Serialize(sw, rateResp);
                ResponseXml = result_xml.ToString();

                // pass the response xml back to the responder
            }
            catch (Exception ex)
            {
                result.Code = -1;
                result.Message = string.Format("ProviderXmlFedExRate.ProcessRequest: {0}", ex.Message);
                if (ex is SoapException)
                {
                    SoapException soap_ex = (SoapException)ex;
                    // The fault detail XML is returned as Content so the caller can read the
                    // service's own error.
                    if (soap_ex != null && soap_ex.Detail != null)
                    {
                        result.Content = soap_ex.Detail.InnerXml;
                    }
                }
            }
            return result;
        }
    }
}
