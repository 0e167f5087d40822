using System;

namespace SelviNex.M3Utils
{
    public static class AppLog
    {
        public enum EType
        {
            All
        }

        // one time-stamped line on standard error, so that standard output carries only the answer
        public static void WriteEntry(EType type, string message, string source)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}", DateTime.Now, type, source, message);
        }
    }
}
