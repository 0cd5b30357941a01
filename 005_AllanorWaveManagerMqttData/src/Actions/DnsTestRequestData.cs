/*
 * Names the host to query in a DNS test and the record code to ask for.
 */
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.MqttData.Actions
{
    public class DnsTestRequestData : IActionRequestData
    {
        public string?           Host { get; set; }
        public EDnsRegisterCode Code { get; set; }
    }
}
