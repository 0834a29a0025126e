/*
 * WCF client proxy for the signing-service contract. Each method passes its arguments unchanged to
 * the ClientBase channel and returns the reply through the out parameters. The whole endpoint
 * comes from GM24IntegrationServiceClientFactory, so the binding, address, timeouts and proxy
 * settings are all decided there.
 */
using System.ServiceModel;

namespace SyviTra;

class GM24IntegrationServiceClient : ClientBase<IGM24IntegrationService>, IGM24IntegrationService
{
    /// <summary>
    /// The endpoint must already carry the contract, binding and address, because this client takes
    /// no configuration of its own.
    /// </summary>
    public GM24IntegrationServiceClient(System.ServiceModel.Description.ServiceEndpoint endpoint) : base(endpoint) { }

    public void DirectorySignerLogin(string login, string password, out string allowed)
    {
        base.Channel.DirectorySignerLogin(login, password, out allowed);
    }

    public void DirectorySignerGetTimeStamp(byte[] data, out byte[] ts)
    {
        base.Channel.DirectorySignerGetTimeStamp(data, out ts);
    }

    public void GetTimeStampConfig(string login, string password, out string TimeStampAuthority, out byte[] TimeStampCertStore, out string TimeStampCertStorePassword, out string TimeStampLogin, out string TimeStampPwd)
    {
        base.Channel.GetTimeStampConfig(login, password, out TimeStampAuthority, out TimeStampCertStore, out TimeStampCertStorePassword, out TimeStampLogin, out TimeStampPwd);
    }
}
