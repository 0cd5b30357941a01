/*
 * Names one or more users, a lock flag, and a lockout length held as a double.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserLockoutRequestDTO
    {
        public string[] UserNames { get; set; }
        public bool IsLocked { get; set; }
        public double LockoutTimeSpan_D { get; set; }
    }
}
