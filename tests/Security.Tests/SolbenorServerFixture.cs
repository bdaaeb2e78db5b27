using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs the stand-in Solbenor server in this process on a free port, with a copy of its data
    /// file and a temporary upload folder, for the tests of the "server" collection.
    /// </summary>
    public class SolbenorServerFixture : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SolbenorServer-" + Guid.NewGuid().ToString("N"));

        public SolbenorServerFixture()
        {
            Directory.CreateDirectory(folder);
            var dataFile = Path.Combine(folder, "data.json");
            File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SolbenorServerFixture).Assembly.CodeBase).LocalPath), "data.json"), dataFile);
            UploadFolder = Path.Combine(folder, "uploads");

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Server = new SolbenorServer.Server(port, dataFile, UploadFolder, "ann@alder.example");
            Server.Start();
        }

        public SolbenorServer.Server Server { get; }

        /// <summary>
        /// The server's address, ending with "/".
        /// </summary>
        public string BaseUrl => Server.BaseUrl;

        public string UploadFolder { get; }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<SolbenorServerFixture>
    {
    }
}
