// Stand-in for the signing integration service (a sign-in service): it hosts the project's own
// contract and answers the two operations PDFSigner calls.
using System;
using System.ServiceModel;
using SyviTra;

namespace StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class IntegrationService : IGM24IntegrationService
    {
        readonly Server _server;
        readonly string _login;
        readonly string _password;

        public IntegrationService(Server server, string login, string password)
        {
            _server = server;
            _login = login;
            _password = password;
        }

        /// <summary>
        /// Allowed is non-empty only for the login and password the server was started with.
        /// </summary>
        public void DirectorySignerLogin(string login, string password, out string allowed)
        {
            allowed = login == _login && password == _password ? "signer" : "";
        }

        public void DirectorySignerGetTimeStamp(byte[] data, out byte[] ts)
        {
            throw new NotSupportedException("The stand-in does not serve DirectorySignerGetTimeStamp.");
        }

        /// <summary>
        /// The server's own timestamp authority, the timestamp client store with its password, and
        /// the server's login.
        /// </summary>
        public void GetTimeStampConfig(string login, string password, out string TimeStampAuthority, out byte[] TimeStampCertStore, out string TimeStampCertStorePassword, out string TimeStampLogin, out string TimeStampPwd)
        {
            TimeStampAuthority = _server.TsaUrl;
            TimeStampCertStore = _server.Ca.TsaClientPfx;
            TimeStampCertStorePassword = TestCa.TsaClientPassword;
            TimeStampLogin = _login;
            TimeStampPwd = _password;
        }
    }
}
