/*
 * Error record with description, source, a status flag, a number and an Erl value.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public class SnmpWMError
    {
        public string Description { get; set; }
        public string Source { get; set; }
        public bool Status { get; set; }
        public int Number { get; set; }
        public int Erl { get; set; }
    }
}
