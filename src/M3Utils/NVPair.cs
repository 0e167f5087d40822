/*
 * One name and its value, used for query parameters and headers.
 */
namespace SelviNex.M3Utils
{
    public class NVPair
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
