/*
 * Keeps refresh-token records in a per-instance list guarded by one static lock, and offers
 * lookup, filtered copy, add and predicate-based delete as already-completed tasks. Each member
 * runs synchronously under the lock, so awaiting callers see the list as it was at the call.
 */
using Allanor.WaveManager.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    public class InMemoryRefreshTokenRepository : IRefreshTokenRepository
    {
        /// <summary>
        /// Static, so every repository instance waits on this same lock even though each holds its
        /// own list.
        /// </summary>
        private static object RefreshTokenHandlerLocker = new object();
        private readonly List<JwtData> _currentRefreshTokens = new();
        public Task<JwtData> GetTokenByValue(string tokenValue)
        {
            lock (RefreshTokenHandlerLocker)
            {
                // Exact, case-sensitive match. Yields null when nothing matches, and only the
                // earliest entry when values repeat, since Add never checks for duplicates.
                var refreshToken = _currentRefreshTokens.FirstOrDefault(r => r.Value == tokenValue);
                return Task.FromResult(refreshToken);
            }
        }

        public Task<List<JwtData>> Where(Predicate<JwtData> predicateFunction)
        {
            // This read takes the same lock as the other members.
            lock (RefreshTokenHandlerLocker)
            {
                var res = _currentRefreshTokens.Where(x => predicateFunction(x)).ToList();
                return Task.FromResult(res);
            }
        }

        public Task Add(JwtData refreshToken)
        {
            lock (RefreshTokenHandlerLocker)
            {
                _currentRefreshTokens.Add(refreshToken);
                return Task.CompletedTask;
            }
        }

        public Task DeleteAllWhere(Predicate<JwtData> predicateFunction)
        {
            lock (RefreshTokenHandlerLocker)
            {
                _currentRefreshTokens.RemoveAll(x => predicateFunction(x));
                return Task.CompletedTask;
            }
        }
    }
}
