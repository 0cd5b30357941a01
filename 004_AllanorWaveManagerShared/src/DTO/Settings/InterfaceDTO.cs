namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// A network interface of the server host, which the operator switches on or off for discovery.
    /// </summary>
    public class InterfaceDTO
    {
        public int Id { get; set; }
        public string? IPAddress { get; set; }
        public string? Mask { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public bool IsEnabled { get; set; }
    }
}
