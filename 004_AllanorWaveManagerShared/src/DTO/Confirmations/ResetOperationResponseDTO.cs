/*
 * Outcome of a reset: a success flag plus an error message.
 */
namespace Allanor.WaveManager.Shared.DTO.Confirmations
{
    public class ResetOperationResponseDTO
    {
        public bool IsReset { get; set; }
        public string ErrorMessage { get; set; }
    }
}
