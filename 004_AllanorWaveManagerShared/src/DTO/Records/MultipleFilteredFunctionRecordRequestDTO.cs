namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Record filter of several functions sharing one date range. A null date leaves that bound open.
    /// </summary>
    public class MultipleFilteredFunctionRecordRequestDTO
    {
        public List<int> FunctionIds { get; set; } = new List<int>();
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}
