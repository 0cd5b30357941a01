using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Operational.Actions;

/// <summary>
/// Outcome of an action run against one product. The class constraint on DataType lets Data be a
/// nullable reference.
/// </summary>
public class TActionResult<DataType> where DataType : class
{
    public string ProductId { get; set; }

    /// <summary>
    /// Error responses set this to ECommanState.Failed. Callers should check State before reading
    /// Data.
    /// </summary>
    public ECommanState State { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// Product [action] data
    /// </summary>
    public DataType? Data { get; set; }

    /// <summary>
    /// Create an error response (No data)
    /// </summary>
    /// <param name="productId"></param>
    /// <param name="errorMessage"></param>
    /// <returns></returns>
    public static TActionResult<DataType> GetErrorResponse(string productId, string errorMessage)
    {
        // Data stays null and State is Error. The caller's message is kept as given, even when
        // empty.
        return new TActionResult<DataType>
        {
            ProductId = productId,
            State = ECommanState.Failed,
            ErrorMessage = errorMessage
        };
    }
}
