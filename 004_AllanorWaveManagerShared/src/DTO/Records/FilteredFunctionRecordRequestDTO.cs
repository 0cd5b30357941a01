namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Record filter of one function. A null date leaves that bound open.
    /// </summary>
    public class FilteredFunctionRecordRequestDTO
    {
        public int FunctionId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}
