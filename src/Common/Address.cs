/*
 * Holds an address as an ordered list of text lines, starting empty.
 */
using System.Collections.Generic;

namespace SelviNex.Common
{
    public class Address
    {
        public List<string> AddressLines { get; set; } = new List<string>();
    }
}
