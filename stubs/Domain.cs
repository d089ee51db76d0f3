// Stand-in for ABP's Ddd.Domain and local event bus packages, and for the database (in memory).
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Domain.Entities
{
    /// <summary>
    /// Imitates ABP entities, repositories and event contracts over an in-memory table per type; Id
    /// has a public setter here, while ABP's is protected.
    /// </summary>
    public abstract class Entity<TKey>
    {
        public TKey Id { get; set; }
    }

    public class EntityNotFoundException(Type entityType, object id) : AbpException($"No {entityType.Name} {id}");
}

namespace Volo.Abp.Domain.Entities.Events
{
    public class EntityChangedEventData<TEntity>(TEntity entity)
    {
        public TEntity Entity { get; } = entity;
    }
}

namespace Volo.Abp.EventBus
{
    public interface ILocalEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }
}

namespace Volo.Abp.Linq
{
    public class AsyncQueryableExecuter
    {
        public Task<T> MaxAsync<T>(IQueryable<T> queryable) => Task.FromResult(queryable.Max());
        public Task<bool> AnyAsync<T>(IQueryable<T> queryable) => Task.FromResult(queryable.Any());
        public Task<int> CountAsync<T>(IQueryable<T> queryable) => Task.FromResult(queryable.Count());
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => Task.FromResult(queryable.ToList());
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        IServiceProvider ServiceProvider { get; }
        AsyncQueryableExecuter AsyncExecuter { get; }
        Task<IQueryable<TEntity>> GetQueryableAsync();
        Task<List<TEntity>> GetListAsync();
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> GetAsync(TKey id);
        Task<TEntity> InsertAsync(TEntity entity);
        Task<TEntity> UpdateAsync(TEntity entity);
        Task DeleteAsync(TKey id);
    }
}

namespace Volo.Abp.Domain.Repositories.MemoryDb
{
    public class MemoryDatabase : ISingletonDependency
    {
        private readonly ConcurrentDictionary<Type, object> _tables = new();

        public List<TEntity> Table<TEntity>() => (List<TEntity>)_tables.GetOrAdd(typeof(TEntity), _ => new List<TEntity>());
    }

    public class MemoryDbRepository<TEntity>(IServiceProvider serviceProvider) : IRepository<TEntity, Guid>, ITransientDependency
        where TEntity : Entity<Guid>
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public IServiceProvider ServiceProvider { get; } = serviceProvider;
        public AsyncQueryableExecuter AsyncExecuter { get; } = new();
        private List<TEntity> Table => ServiceProvider.GetRequiredService<MemoryDatabase>().Table<TEntity>();

        public Task<IQueryable<TEntity>> GetQueryableAsync()
        {
            var tenantId = ServiceProvider.GetRequiredService<ICurrentTenant>().Id;
            var filtered = ServiceProvider.GetRequiredService<IDataFilter>().IsEnabled<IMultiTenant>();
            lock (Table)
                return Task.FromResult(Table.Where(e => !filtered || e is not IMultiTenant m || m.TenantId == tenantId).Select(Clone).ToList().AsQueryable());
        }

        public async Task<List<TEntity>> GetListAsync() => (await GetQueryableAsync()).ToList();
        public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate) => (await GetQueryableAsync()).Where(predicate).ToList();
        public async Task<TEntity> GetAsync(Guid id) =>
            (await GetQueryableAsync()).FirstOrDefault(e => e.Id == id) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public async Task<TEntity> InsertAsync(TEntity entity)
        {
            if (entity.Id == Guid.Empty)
                entity.Id = Guid.NewGuid();
            await SaveAsync(entity, table => table.Add(Clone(entity)));
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity)
        {
            await SaveAsync(entity, table => table[table.FindIndex(e => e.Id == entity.Id)] = Clone(entity));
            return entity;
        }

        /// <summary>
        /// A missing id throws EntityNotFoundException here, whereas ABP's DeleteAsync by id
        /// returns quietly when nothing is found.
        /// </summary>
        public async Task DeleteAsync(Guid id) => await SaveAsync(await GetAsync(id), table => table.RemoveAll(e => e.Id == id));

        /// <summary>Stores the change only when no local event handler throws.</summary>
        private async Task SaveAsync(TEntity entity, Action<List<TEntity>> change)
        {
            foreach (var handler in ServiceProvider.GetServices<ILocalEventHandler<EntityChangedEventData<TEntity>>>())
                await handler.HandleEventAsync(new EntityChangedEventData<TEntity>(entity));
            lock (Table)
                change(Table);
        }

        private static TEntity Clone(TEntity entity) => (TEntity)CloneMethod.Invoke(entity, null);
    }
}
