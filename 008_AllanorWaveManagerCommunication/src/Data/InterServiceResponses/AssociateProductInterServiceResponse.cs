/*
 * Outcome of one product association: the serial number, the product id, a status and an error
 * message.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class AssociateProductInterServiceResponse
{
    public string? SerialNumber { get; set; }
    public string? ProductId { get; set; }
    public EProductAssociationStatus AssociationStatus { get; set; }
    public string? ErrorMessage { get; set; }
}
