/*
 * Reports the outcome of a command on one product; IsDone is true only for Success, not for Failed
 * or Timeout.
 */
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions;

public class ActionResultDTO
{
    public string ProductId { get; set; }
    public ECommanState State { get; set; }
    public bool IsDone => State == ECommanState.Success;
    public string? ErrorMessage { get; set; }
}
