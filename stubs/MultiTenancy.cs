// Stand-in for ABP's MultiTenancy, Data and Caching packages.
using System.Collections.Immutable;
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.MultiTenancy
{
    /// <summary>
    /// Keeps tenant and filter state per async flow and stores cache items as JSON under
    /// tenant-scoped keys.
    /// </summary>
    public interface IMultiTenant
    {
        Guid? TenantId { get; set; }
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }
        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private readonly AsyncLocal<Guid?> _id = new();

        public Guid? Id => _id.Value;

        public IDisposable Change(Guid? id)
        {
            var previous = _id.Value;
            _id.Value = id;
            return new DisposeAction(() => _id.Value = previous);
        }
    }
}

namespace Volo.Abp.Data
{
    public interface IDataFilter
    {
        IDisposable Disable<TFilter>();
        bool IsEnabled<TFilter>();
    }

    public class DataFilter : IDataFilter, ISingletonDependency
    {
        private readonly AsyncLocal<ImmutableHashSet<Type>> _disabled = new();

        public IDisposable Disable<TFilter>()
        {
            var previous = _disabled.Value ?? [];
            _disabled.Value = previous.Add(typeof(TFilter));
            return new DisposeAction(() => _disabled.Value = previous);
        }

        public bool IsEnabled<TFilter>() => _disabled.Value?.Contains(typeof(TFilter)) != true;
    }
}

namespace Volo.Abp.Caching
{
    public interface IDistributedCache<TCacheItem, TCacheKey>
    {
        Task<TCacheItem> GetAsync(TCacheKey key);
        Task SetAsync(TCacheKey key, TCacheItem value);
        Task RemoveAsync(TCacheKey key);
    }

    public class DistributedCache<TCacheItem, TCacheKey>(IDistributedCache cache, ICurrentTenant currentTenant) : IDistributedCache<TCacheItem, TCacheKey>
    {
        public async Task<TCacheItem> GetAsync(TCacheKey key) =>
            await cache.GetAsync(Key(key)) is { } bytes ? JsonSerializer.Deserialize<TCacheItem>(bytes) : default;

        /// <summary>
        /// Entries never expire here, while ABP applies a default 20-minute sliding expiration.
        /// </summary>
        public Task SetAsync(TCacheKey key, TCacheItem value) =>
            cache.SetAsync(Key(key), JsonSerializer.SerializeToUtf8Bytes(value), new DistributedCacheEntryOptions());

        public Task RemoveAsync(TCacheKey key) => cache.RemoveAsync(Key(key));

        private string Key(TCacheKey key) => $"t:{currentTenant.Id},n:{typeof(TCacheItem).FullName},k:{key}";
    }
}
