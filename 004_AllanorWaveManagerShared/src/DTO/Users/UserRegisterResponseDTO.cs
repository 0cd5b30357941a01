/*
 * Reports a registration outcome: the user id, a success flag and any error messages.
 */
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserRegisterResponseDTO
    {
        public string UserId { get; set; }
        public bool IsRegisterSucceed { get; set; }
        public IEnumerable<string> ErrorMessages { get; set; }
    }
}
