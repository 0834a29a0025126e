using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using StandIn;
using Xunit;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Security.Tests
{
    /// <summary>
    /// One stand-in server for the whole run, on a free localhost port, with its files in a
    /// temporary folder.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly Server Server;

        public StandInFixture()
        {
            Directory.CreateDirectory(Folder);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new Server(port, Folder);
        }

        public X509Certificate[] Chain => new[] { Server.Ca.SignerCert, Server.Ca.CaCert };

        public X509Certificate2 SignerCertificate()
        {
            return new X509Certificate2(Path.Combine(Folder, "signer.pfx"), TestCa.SignerPassword, X509KeyStorageFlags.Exportable);
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
