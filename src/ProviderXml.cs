namespace SelviNex.M3Services
{
    abstract class ProviderXml
    {
        public string ResponseXml { get; set; }

        // the response of a provider whose answer is not xml, held in ResponseXml for the responder
        public string ResponseText
        {
            get { return ResponseXml; }
            set { ResponseXml = value; }
        }

        public abstract ResultBase ProcessRequest(string reqXml);
    }
}
