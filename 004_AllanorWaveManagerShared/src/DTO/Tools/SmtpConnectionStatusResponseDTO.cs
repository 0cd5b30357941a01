/*
 * Returns an SMTP connection test's status code and optional message.
 */
namespace Allanor.WaveManager.Shared.DTO.Tools;

public class SmtpConnectionStatusResponseDTO
{
    public int StatusCode { get; set; }

    public string? Message { get; set; }
}
