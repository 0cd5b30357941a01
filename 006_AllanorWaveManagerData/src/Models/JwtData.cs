/*
 * Stored token value of a given type with its UTC expiry time, tied to one owning user.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    public class JwtData
    {
        [Key]
        public long Id { get; set; }
        public string Value { get; set; } = null!;
        public DateTime ExpirationTime_Utc { get; set; }
        public EJwtType Type { get; set; }

        public string UserId { get; set; } = null!;
        /// <summary>
        /// UserId holds the foreign key, and User is its navigation property.
        /// </summary>
        [ForeignKey(nameof(UserId))]
        public User User { get; set; } = null!;
    }
}
