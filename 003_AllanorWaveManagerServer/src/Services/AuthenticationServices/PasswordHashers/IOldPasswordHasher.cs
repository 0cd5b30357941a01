/*
 * Contract for hashing a plain-text password and checking a provided password against a stored
 * hash.
 */
namespace Allanor.WaveManager.Server.Services.AuthenticationServices.PasswordHashers
{
    public interface IOldPasswordHasher
    {
        string Hash(string pleinTextPassword);
        bool IsPasswordHashValid(string providedPassword, string passwordHash);
    }
}
