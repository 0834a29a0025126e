using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using StandIn;
using Xunit;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

// Mono once failed a parallel run with "Method has zero rva" while loading assemblies on several threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// One stand-in server for the whole run, on a free localhost port, with its files in a
    /// temporary folder. Its signer certificate sits in the current user's store "MY" with the key
    /// pair where Mono finds it, and its CA in the user's Trust store, until the run ends.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public const string Login = "signer-login";
        public const string Password = "signer-password";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly Server Server;
        readonly string _keyPairs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
        readonly string[] _keyPairsBefore;

        public StandInFixture()
        {
            Directory.CreateDirectory(Folder);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new Server(port, Folder, Login, Password);

            _keyPairsBefore = KeyPairs();
            using (Process certmgr = Process.Start(new ProcessStartInfo("certmgr", $"-importKey -c -p {TestCa.SignerPassword} My \"{Path.Combine(Folder, "signer.pfx")}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                certmgr.StandardOutput.ReadToEnd();
                certmgr.WaitForExit();
            }
            ChangeStore(new X509Store(StoreLocation.CurrentUser), Server.Ca.SignerCert, true);
            ChangeStore(new X509Store("Trust", StoreLocation.CurrentUser), Server.Ca.CaCert, true);
        }

        public X509Certificate[] Chain => new[] { Server.Ca.SignerCert, Server.Ca.CaCert };

        public string SignerSerial => new X509Certificate2(Server.Ca.SignerCert.GetEncoded()).SerialNumber;

        public X509Certificate2 SignerCertificate()
        {
            return new X509Certificate2(Path.Combine(Folder, "signer.pfx"), TestCa.SignerPassword, X509KeyStorageFlags.Exportable);
        }

        public static void ChangeStore(X509Store store, X509Certificate cert, bool add)
        {
            using (store)
            {
                store.Open(OpenFlags.ReadWrite);
                if (add)
                    store.Add(new X509Certificate2(cert.GetEncoded()));
                else
                    store.Remove(new X509Certificate2(cert.GetEncoded()));
            }
        }

        string[] KeyPairs()
        {
            return Directory.Exists(_keyPairs) ? Directory.GetFiles(_keyPairs) : new string[0];
        }

        public void Dispose()
        {
            ChangeStore(new X509Store(StoreLocation.CurrentUser), Server.Ca.SignerCert, false);
            ChangeStore(new X509Store("Trust", StoreLocation.CurrentUser), Server.Ca.CaCert, false);
            foreach (string keyPair in KeyPairs().Except(_keyPairsBefore))
            {
                File.Delete(keyPair);
            }
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
