using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Alrero.TaldaVia.ServiceNET
{
    /// <summary>
    /// Hosts TaldaVia on the endpoint that App.config gives, until Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var host = new ServiceHost(typeof(TaldaVia)))
            {
                host.Open();
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                {
                    Console.WriteLine("TaldaVia listening on " + endpoint.Address);
                }
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
