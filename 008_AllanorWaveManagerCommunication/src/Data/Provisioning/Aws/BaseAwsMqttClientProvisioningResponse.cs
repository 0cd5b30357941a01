/*
 * Shared state code and message for provisioning replies.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class BaseAwsMqttClientProvisioningResponse
{
    public EAwsProvisioningOperationState StatusCode { get; set; }
    public string? Message { get; set; }
}
