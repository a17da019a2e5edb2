/*
 * Stand-in for the web data service that the client syncs with: a WCF service on netTcpBinding
 * with security None (so it checks no sign-in), with starting rows from a data file.
 * Usage: DataService.exe PORT DATAFILE
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace Alralor.DataService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Data service listening on net.tcp://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Loads the starting rows from the data file and opens the service on the loopback port.
        /// </summary>
        public static ServiceHost Start(int port, string dataFile)
        {
            DataService.Database = new ServerDatabase(dataFile);
            ServiceHost host = new ServiceHost(typeof(DataService));
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            host.AddServiceEndpoint(typeof(IAlralorSyncContract), binding, "net.tcp://127.0.0.1:" + port + "/Data/v1_1/DataService.svc");
            // The client is told why a call failed.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }
    }
}
