/*
 * Builds one service client for a fixed address, caches it, and replaces it when it goes stale or
 * breaks. Each read of Instance checks the cached client, creates a new one if needed, and then
 * records the access time. Callers should therefore read Instance for every call rather than keep
 * a client of their own.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace SyviTra;

class GM24IntegrationServiceClientFactory
{
    string _address;
    GM24IntegrationServiceClient _instance;
    /// <summary>
    /// MinValue means no access has happened yet.
    /// </summary>
    DateTime _lastCallTime = DateTime.MinValue;
    bool _secureTransport = true;

    public GM24IntegrationServiceClientFactory(String address, Boolean secureTransport = true)
    {
        _address = address;
        _secureTransport = secureTransport;
    }

    public GM24IntegrationServiceClient Instance
    {
        get
        {

            // A new client is built when none exists yet, when the last access was more than 9
            // minutes ago, or when the channel is Closed or Faulted. For example, reading at 10:00
            // and again at 10:10 yields a fresh client.
            if (_instance == null || _lastCallTime.Add(TimeSpan.FromMinutes(9)) < DateTime.Now || _instance.State == CommunicationState.Closed || _instance.State == CommunicationState.Faulted)
            {
                BasicHttpBinding binding = null;

                if (_secureTransport)
                {
                    binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                }
                else
                {
                    binding = new BasicHttpBinding();
                }

                binding.OpenTimeout = TimeSpan.FromMinutes(3);
                binding.SendTimeout = TimeSpan.FromMinutes(10);
                // 104857600 bytes is 100 MiB (100 × 1024 × 1024). The same limit goes to the
                // message size and to the string and array reader quotas, so large payloads such
                // as timestamp store bytes fit.
                binding.MaxReceivedMessageSize = 104857600;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.ReaderQuotas.MaxStringContentLength = 104857600;
                binding.ReaderQuotas.MaxArrayLength = 104857600;


                ConfigureProxy(binding);

                ContractDescription contract = ContractDescription.GetContract(typeof(IGM24IntegrationService));
                EndpointAddress address = new EndpointAddress(_address);
                ServiceEndpoint endpoint = new ServiceEndpoint(contract, binding, address);
                _instance = new GM24IntegrationServiceClient(endpoint);
            }
            // The time is stamped on every read, including reuse, so the 9-minute window counts
            // from the last access and not from when the client was created.
            _lastCallTime = DateTime.Now;
            return _instance;
        }
    }

    private void ConfigureProxy(BasicHttpBinding binding)
    {
        // Outgoing calls use the system default proxy settings.
        binding.UseDefaultWebProxy = true;
    }

}
