/*
 * Connects the MQTT client to an AWS IoT broker using connection data from the client manager. The
 * client authenticates with a certificate over TLS 1.2 on port 443. If no connection data is
 * returned, it logs an error and returns without connecting or throwing.
 */
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;

using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Formatter;

using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices.AwsClientServices
{
    public class AwsMqttClientService : BaseMqttClientService
    {
        public AwsMqttClientService(ILogger<AwsMqttClientService> logger, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient)
             : base(logger, clientManagerInterface, interServiceSignalClient)
        {
        }

        // standard TLS settings provided by AWS
        protected override async Task ConnectAsync()
        {
            _logger.LogDebug("AwsMqttClientService ConnectAsync.");
            // The endpoint, client id, certificate, private key and root CA all come from this
            // single call.
            var connectionData = await _clientManagerInterface.GetMqttClientConnectionDataAsync();
            if (connectionData is not null)
            {
                // Standard TLS settings
                // https://docs.aws.amazon.com/iot/latest/developerguide/mqtt.html

                var tlsOptions = new MqttClientTlsOptionsBuilder()
                  .UseTls(true)
                  .WithSslProtocols(SslProtocols.Tls12)
                  .WithAllowUntrustedCertificates(false)
                  .WithIgnoreCertificateChainErrors(false)
                  .WithIgnoreCertificateRevocationErrors(false)
                  .WithApplicationProtocols([new SslApplicationProtocol("x-amzn-mqtt-ca")])
                  .WithClientCertificates(
                      [
                          X509CertificateLoader.LoadPkcs12(X509Certificate2.CreateFromPem(
                              connectionData.CertificatePem.AsSpan(),
                              connectionData.PrivateKey.AsSpan()).Export(X509ContentType.Pfx), null),
                          X509Certificate2.CreateFromPem(connectionData.RootCa.AsSpan()),
                      ])
                  .Build();

                // Uses MQTT 3.1.1 with a clean session and a 60-second keep-alive. The address
                // family is left unspecified, so the endpoint may resolve to IPv4 or IPv6.
                var options = new MqttClientOptionsBuilder()
                    .WithClientId(connectionData.Id)
                    .WithTcpServer(connectionData.EndpointAddress, 443, System.Net.Sockets.AddressFamily.Unspecified)
                    .WithProtocolVersion(MqttProtocolVersion.V311)
                    .WithTlsOptions(tlsOptions)
                    .WithCleanStart(true)
                    .WithKeepAlivePeriod(TimeSpan.FromSeconds(60))
                    .Build();

                await _mqttClient.ConnectAsync(options);
            }
            else
            {
                _logger.LogError("Unable to connect MQTT broker due to the lack of connection data");
            }
        }
    }
}
