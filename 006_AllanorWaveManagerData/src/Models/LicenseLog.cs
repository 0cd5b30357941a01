/*
 * Row in the LicenseLog table recording one license operation, its UTC creation time and an
 * optional description, product id and user name.
 */
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    [Table(nameof(LicenseLog))]
    public class LicenseLog : BaseBigDataModel
    {
        public ELicenseOperation Operation { get; set; }
        public string? Description { get; set; }
        public DateTime CreationDateTime_Utc { get; set; }
        public string? ProductId { get; set; }
        public string? UserName { get; set; }
    }
}
