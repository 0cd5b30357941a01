/*
 * Requests an HTTPS certificate update for the listed products, with a port, an HTTP server switch
 * and an optional UTC time.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Updates
{
    public class UpdateHttpsCertificateRequestDTO
    {
        public string[] ProductIds { get; set; }
        public bool DisableHttpServer { get; set; }
        public int Port { get; set; }
        public DateTime? PredictedDateTime_Utc { get; set; }
    }
}
