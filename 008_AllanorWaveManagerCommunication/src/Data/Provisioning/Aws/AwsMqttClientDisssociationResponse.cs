/*
 * Disassociation reply with one item per client id; both levels carry the base StatusCode and
 * Message.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientItemDisassociationResponse : BaseAwsMqttClientProvisioningResponse
{
    public string? Id { get; set; }
}

public class AwsMqttClientDisassociationResponse : BaseAwsMqttClientProvisioningResponse
{
    public List<AwsMqttClientItemDisassociationResponse>? DisassociationResponses { get; set; }
}
