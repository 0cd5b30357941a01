/*
 * Async contract for refresh-token records stored as JwtData: look one up by its token value,
 * filter or bulk-delete with a Predicate, and add new records.
 */
using Allanor.WaveManager.Data.Models;
namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    public interface IRefreshTokenRepository
    {
        Task<JwtData> GetTokenByValue(string tokenValue);
        Task<List<JwtData>> Where(Predicate<JwtData> predicateFunction);
        Task Add(JwtData refreshToken);
        Task DeleteAllWhere(Predicate<JwtData> predicateFunction);
    }
}
