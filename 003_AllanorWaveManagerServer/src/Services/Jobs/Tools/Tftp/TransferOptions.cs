using System;
using System.Net;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Tftp
{
    /// <summary>
    /// Describes transfer options
    /// </summary>
    public class TransferOptions
   {
        /// <summary>
        /// Client action
        /// </summary>
        public TransferType Action { get; set; }

        /// <summary>
        /// Local file name
        /// </summary>
        public string LocalFilename { get; set; }

        /// <summary>
        /// Remote file name
        /// </summary>
        public string RemoteFilename { get; set; }

        /// <summary>
        /// TFTP Server address
        /// </summary>
        public IPAddress Host { get; set; }
    }
}
