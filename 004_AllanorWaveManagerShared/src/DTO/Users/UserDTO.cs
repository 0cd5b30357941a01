/*
 * Carries a user's account data as read back, with role as text and lock and validity flags; it
 * has no validation attributes.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserDTO
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime? ValidityEndDateTime_Utc { get; set; }
        public string CompanyName { get; set; }
        public string Role { get; set; }
        public bool IsLocked { get; set; }
        public bool IsValid { get; set; }
    }
}
