/*
 * Picks a password hasher from the algorithm stored for a user. BCrypt gives BCryptPasswordHasher,
 * and every other value gives ASP.NET Core Identity's default PasswordHasher. The BCrypt hasher
 * can both hash and check. It reports every matching password as SuccessRehashNeeded, the Identity
 * result that asks the caller to store a fresh hash.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Identity;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices.PasswordHashers
{
    /// <summary>
    /// Gives the password hasher matching the algorithm a user's password was hashed with.
    /// </summary>
    public static class PasswordHasherFactory
    {
        public static IPasswordHasher<User> CreatePasswordHasher(EPasswordHashingAlgorithm passwordHashingAlgorithm)
        {
            switch (passwordHashingAlgorithm)
            {
                case EPasswordHashingAlgorithm.BCrypt:
                    return new BCryptPasswordHasher();
                default:
                    // Any other value, including a number not declared in the enum, falls back to
                    // the Identity hasher.
                    return new PasswordHasher<User>();
            }
        }
    }

    /// <summary>
    /// Checks passwords hashed with BCrypt by older versions.
    /// </summary>
    public class BCryptPasswordHasher : IPasswordHasher<User>, IOldPasswordHasher
    {
        public string Hash(string pleinTextPassword) => BCrypt.Net.BCrypt.HashPassword(pleinTextPassword);

        public bool IsPasswordHashValid(string providedPassword, string passwordHash) => BCrypt.Net.BCrypt.Verify(providedPassword, passwordHash);

        public string HashPassword(User user, string password) => Hash(password);

        public PasswordVerificationResult VerifyHashedPassword(User user, string hashedPassword, string providedPassword)
        {
            // A match never yields plain Success, and a mismatch yields Failed.
            return IsPasswordHashValid(providedPassword, hashedPassword) ? PasswordVerificationResult.SuccessRehashNeeded : PasswordVerificationResult.Failed;
        }
    }
}
