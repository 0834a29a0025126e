/*
 * WCF contract for the signing service, covering the login check, timestamping of raw bytes and
 * retrieval of the timestamp authority settings. Every operation returns its results through out
 * parameters, which WCF maps to parts of the reply message.
 */
using System.ServiceModel;

namespace SyviTra
{
    [ServiceContract(Namespace = "http://signing-service.example/GM24IntegrationService")]
    public interface IGM24IntegrationService
    {

        [OperationContract]
        void DirectorySignerLogin(string login, string password, out string allowed);

        [OperationContract]
        void DirectorySignerGetTimeStamp(byte[] data, out byte[] ts);

        [OperationContract]
        void GetTimeStampConfig(string login, string password, out string TimeStampAuthority, out byte[] TimeStampCertStore, out string TimeStampCertStorePassword, out string TimeStampLogin, out string TimeStampPwd);
    }
}
