using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Base class defining update to apply on product.
/// </summary>
public class UpdateDTO
{
    /// <summary>
    /// Id of the product to be updated
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Type of the update type from EUpdateType
    /// </summary>
    public EUpdateType UpdateType { get; set; }
	/// <summary>
	/// Field to indicate if the update has been postponed
	/// </summary>
	public bool IsPostponed { get; set; }
	/// <summary>
	/// Status of the update. Pending-> the update is planned. InProgress -> the update is being processed. Completed -> the update ended successfully. Error -> the update ended with problems.
	/// </summary>
	public EUpdateStatus Status { get; set; }
    /// <summary>
    /// Details when the update is in error state.
    /// </summary>
    public string? StatusDetails { get; set; }
    /// <summary>
    /// Predicted date and time in UTC timezone.
    /// </summary>
    public DateTime PredictedDateTime_Utc { get; set; }
    /// <summary>
    /// Date and time in UTC timezone when the next attempt of update.
    /// In case of first attempt, the next date of attempt is equal to the predicted one until it's changed.
    /// </summary>
    public DateTime? NextAttemptExecutionDateTime_Utc { get; set; }
    /// <summary>
    /// Date and time in UTC timezone when the update was executed.
    /// Execution means procedure has ended with success or error.
    /// </summary>
    public DateTime? ExecutionDateTime_Utc { get; set; }
    /// <summary>
    /// Number of attempts for the update.
    /// </summary>
    public int AttemptsNumber { get; set; }
	/// <summary>
	/// Indentifier of the product to update
	/// </summary>
	public string? ProductId { get; set; }
	/// <summary>
	/// User name associated with the update
	/// </summary>
	public string? UserName { get; set; }
}
