using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography;

namespace EWS_Capture_Processor
{
    class Program
    {
        static void Main(string[] args)
        {
            Processor p = new Processor();
            p.arg = args[0];
            p.loadConfig();
            p.processEmail();
        }

    }
}
