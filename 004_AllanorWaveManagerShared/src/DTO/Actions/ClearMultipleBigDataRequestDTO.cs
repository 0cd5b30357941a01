/*
 * Same clearing request as the single-product form, but the targets come from the inherited
 * MultipleItemRequestDTO instead of one ProductId.
 */
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class ClearMultipleBigDataRequestDTO: MultipleItemRequestDTO
    {
        public List<EBigDataType> BigDataTypes { get; set; }

        public DateTime PriorToDateTime_Utc { get; set; }
    }
}
