using System;
using System.Configuration;
using System.ServiceModel.Web;
using System.Threading;

namespace MellaNor
{
    public class Program
    {
        public static void Main()
        {
            Uri baseAddress = new Uri(ConfigurationManager.AppSettings["baseAddress"]);
            WebServiceHost host = new WebServiceHost(typeof(MellaNorService), baseAddress);
            host.Open();
            Console.WriteLine("MellaNor is serving at " + baseAddress);
            // Serves until the process is stopped; reads no console, so it runs in the background too.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
