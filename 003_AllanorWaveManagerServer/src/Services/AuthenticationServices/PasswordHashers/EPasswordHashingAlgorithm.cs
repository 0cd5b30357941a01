/*
 * Password hashing schemes that can be selected; each Description attribute gives the member's
 * display text.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices.PasswordHashers {
    public enum EPasswordHashingAlgorithm
    {
        [Description ("Default")]
        Default,
        [Description ("BCrypt")]
        BCrypt
    }
}
