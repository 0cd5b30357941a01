/*
 * Event payload carrying a message text and an SnmpSharpNet VbCollection of variable bindings,
 * both set in the constructor and read-only afterwards.
 */
using System;
using SnmpSharpNet;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http.HttpResults;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Server.Models;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public class TrapEventArgs : EventArgs
    {
        public string Msg { get; }
        public VbCollection OidList { get; }

        public TrapEventArgs(string theEventText, VbCollection OidList)
        {
            this.Msg = theEventText;
            this.OidList = OidList;
        }
    }
}
