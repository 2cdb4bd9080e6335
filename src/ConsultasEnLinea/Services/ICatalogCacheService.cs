/*
 * Asynchronous get-by-key contract that takes a value factory, a time-to-live and a cancellation
 * token.
 */
namespace ConsultasEnLinea.Services
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Caching.Memory;

    public interface ICatalogCacheService
    {
        Task<T> GetAsync<T>(string key, Func<Task<T>> factory, TimeSpan ttl, CancellationToken ct = default);
    }

}
