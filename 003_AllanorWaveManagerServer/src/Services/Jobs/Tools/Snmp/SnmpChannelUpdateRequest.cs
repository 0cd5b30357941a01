/*
 * Adds to SnmpRequest an old and a new channel number, each 0 unless set.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

//************************************************************************************
public class SnmpChannelUpdateRequest : SnmpRequest
{
	public int OldChannel { get; set; }
	public int NewChannel { get; set; }
}
