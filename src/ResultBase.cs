namespace SelviNex.M3Services
{
    public class ResultBase
    {
        // 0 for success, -1 when the provider failed
        public int Code { get; set; }
        public string Message { get; set; }
        public string Content { get; set; }
    }

    public class ResultVersion1 : ResultBase
    {
    }
}
