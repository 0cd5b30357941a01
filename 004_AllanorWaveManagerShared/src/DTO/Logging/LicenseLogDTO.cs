/*
 * One recorded license operation on a product, with its description, UTC creation time and the
 * name of the user who acted.
 */
using Allanor.WaveManager.Shared.Enums;
using System;


namespace Allanor.WaveManager.Shared.DTO.Logging
{
    public class LicenseLogDTO
    {
        public int Id { get; set; }
        public ELicenseOperation Operation { get; set; }
        public string Description { get; set; }
        public DateTime CreationDateTime_Utc { get; set; }
        public string ProductId { get; set; }
        /// <summary>
        /// If null, it is system's license operation
        /// </summary>
        public string? UserName { get; set; }
    }
}
