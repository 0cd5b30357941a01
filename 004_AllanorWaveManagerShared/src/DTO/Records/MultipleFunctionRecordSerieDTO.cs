/*
 * Wraps several function series. Series starts as an empty list.
 */
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DTO.Records;

public class MultipleFunctionRecordSerieDTO
{
    public List<FunctionRecordSerieDTO> Series { get; set; } = new List<FunctionRecordSerieDTO>();
}
