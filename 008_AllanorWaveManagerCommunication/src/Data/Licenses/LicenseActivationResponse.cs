/*
 * Activation result with an IsActivated flag instead of a state code, plus code, token number, UTC
 * time and error text.
 */
namespace Allanor.WaveManager.Communication.Data.Licenses;

public class LicenseActivationResponse
{
    public string? Code { get; set; }
    public bool IsActivated { get; set; }
    public int TokenNumber { get; set; }
    public DateTime ActivationDateTime_UTC { get; set; }
    public string? ErrorMessage { get; set; }
}
