using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Groups;

/// <summary>
/// DTO for updating product IDs assigned to a group
/// </summary>
public class GroupProductsDTO
{
    /// <summary>
    /// The ID of the group to update
    /// </summary>
    [Required]
    public int GroupId { get; set; }

    /// <summary>
    /// Product IDs to assign to the group (null or empty array clears products)
    /// </summary>
    public string[]? ProductIds { get; set; }
}
