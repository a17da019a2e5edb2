using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using System.Xml;
using Alralor.DataService;
using Alralor.Synchronisation.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alralor.Synchronisation.Client.Tests
{
    /// <summary>
    /// Hosts the data-service stand-in on a free loopback port and joins the library's classes as
    /// an application does.
    /// </summary>
    public static class Sync
    {
        public static readonly Guid OrganisationId = new Guid("3f2b8a10-5c47-4e7b-8d2a-9b6c1e4f7a10");
        public static readonly string BaseUrl;

        static Sync()
        {
            int port = FreePort();
            Program.Start(port, DataFile);
            BaseUrl = "net.tcp://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string DataFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"); }
        }

        public static void ResetServer()
        {
            DataService.DataService.Database = new ServerDatabase(DataFile);
        }

        public static string NewDatabase()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        }

        public static AlralorSyncManager NewManager(string database, string baseUrl = null)
        {
            SecureString password = new SecureString();
            foreach (char c in "secret")
            {
                password.AppendChar(c);
            }
            AlralorSyncAgent agent = new AlralorSyncAgent("Data Source=" + database, OrganisationId, Guid.NewGuid());
            return new AlralorSyncManager(agent, baseUrl ?? BaseUrl, "user", password);
        }

        /// <summary>
        /// Runs one sync by hand and waits for it; the completed args, or null after an error.
        /// </summary>
        public static AlralorSyncCompletedEventArgs Run(SyncManager manager)
        {
            AlralorSyncCompletedEventArgs completed = null;
            EventHandler<SyncCompletedEventArgs> onCompleted = (s, e) => completed = (AlralorSyncCompletedEventArgs)e;
            EventHandler<SyncExceptionEventArgs> onException = (s, e) => e.IsHandled = true;
            manager.SyncCompleted += onCompleted;
            manager.SyncException += onException;
            manager.Synchronize();
            WaitWhileSynchronizing(manager);
            manager.SyncCompleted -= onCompleted;
            manager.SyncException -= onException;
            return completed;
        }

        /// <summary>
        /// Also pauses after the run: Mono's net.tcp listener can leave a connection unanswered
        /// when it arrives just as the previous session ends.
        /// </summary>
        public static void WaitWhileSynchronizing(SyncManager manager)
        {
            for (int i = 0; i < 3000 && manager.IsSynchronizing; i++)
            {
                Thread.Sleep(10);
            }
            Thread.Sleep(200);
        }

        /// <summary>
        /// The application's own access to the local database file.
        /// </summary>
        public static DataSet Load(string database)
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(database);
            return dataSet;
        }

        public static void Save(DataSet dataSet, string database)
        {
            using (XmlWriter writer = XmlWriter.Create(database))
            {
                writer.WriteStartElement(dataSet.DataSetName);
                dataSet.WriteXmlSchema(writer);
                dataSet.WriteXml(writer, XmlWriteMode.DiffGram);
                writer.WriteEndElement();
            }
        }
    }
}
