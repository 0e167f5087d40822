/*
 * Describes one HTTP call as data: its method, its URL, query parameters and headers as name-value
 * lists that start empty, an optional body to post, and a certificate path.
 */
using System.Collections.Generic;
using SelviNex.M3Utils;

namespace SelviNex.M3Services
{
    public class M3HttpRequest
    {
        public string Method { get; set; }
        public string UrlString { get; set; }
        public List<NVPair> Parameters { get; set; } = new List<NVPair>();
        public List<NVPair> Headers { get; set; } = new List<NVPair>();
        public string PostData { get; set; }
        public string X509CertPath { get; set; }
    }
}
