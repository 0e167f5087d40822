namespace SelviNex.Common
{
    // one rate of a carrier's reply
    public class Rate
    {
        public string Service { get; set; }
        public decimal Charge { get; set; }
    }
}
