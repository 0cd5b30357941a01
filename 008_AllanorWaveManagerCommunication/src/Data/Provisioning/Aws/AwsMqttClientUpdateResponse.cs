/*
 * Update reply with one item per client id; each item and the batch carry the base StatusCode and
 * Message.
 */
using Allanor.WaveManager.Communication.Data.Provisioning;

namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientItemUpdateResponse : BaseAwsMqttClientProvisioningResponse
{
    public string? Id { get; set; }
}

public class AwsMqttClientUpdateResponse : BaseAwsMqttClientProvisioningResponse
{
    public List<AwsMqttClientItemUpdateResponse>? Responses { get; set; }
}
