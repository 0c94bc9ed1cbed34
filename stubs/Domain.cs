// Stand-in for ABP's domain and infrastructure pieces (Volo.Abp.Ddd.Domain, MultiTenancy, Users, Uow, Settings, Data, EventBus, BackgroundJobs, AuditLogging): plain in-memory behaviour.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.TenantManagement;

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public TKey Id { get; set; }
    }

    public abstract class AggregateRoot<TKey> : Entity<TKey>, IHasExtraProperties, IHasConcurrencyStamp
    {
        public Dictionary<string, object> ExtraProperties { get; set; } = new();

        public string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<TEntity> FindAsync(TKey id);

        Task<TEntity> GetAsync(TKey id);

        Task<TEntity> InsertAsync(TEntity entity);

        Task<TEntity> UpdateAsync(TEntity entity);

        Task DeleteAsync(TKey id);

        Task<long> CountAsync();

        Task<List<TEntity>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting);
    }

    public class InMemoryDb : ISingletonDependency
    {
        private readonly ConcurrentDictionary<Type, object> _tables = new();

        public List<TEntity> Table<TEntity>() => (List<TEntity>)_tables.GetOrAdd(typeof(TEntity), _ => new List<TEntity>());
    }

    // Only the current tenant's rows of an IMultiTenant entity are seen.
    public class InMemoryRepository<TEntity, TKey> : IRepository<TEntity, TKey>, ITransientDependency where TEntity : Entity<TKey>
    {
        private readonly List<TEntity> _rows;
        private readonly ICurrentTenant _currentTenant;

        public InMemoryRepository(InMemoryDb db, ICurrentTenant currentTenant)
        {
            _rows = db.Table<TEntity>();
            _currentTenant = currentTenant;
        }

        public Task<IQueryable<TEntity>> GetQueryableAsync()
        {
            lock (_rows)
            {
                // ABP returns a live database query. This stub returns a snapshot list taken under
                // the lock, filtered by the tenant current at call time, so rows added later are
                // missing from it. Its entities are the stored objects themselves, so editing them
                // changes the table even without UpdateAsync.
                return Task.FromResult(_rows.Where(e => e is not IMultiTenant m || m.TenantId == _currentTenant.Id).ToList().AsQueryable());
            }
        }

        public async Task<TEntity> FindAsync(TKey id) => (await GetQueryableAsync()).FirstOrDefault(e => e.Id.Equals(id));

        /// <summary>
        /// A missing row throws KeyNotFoundException in this stub, whereas ABP throws its
        /// EntityNotFoundException.
        /// </summary>
        public async Task<TEntity> GetAsync(TKey id) => await FindAsync(id) ?? throw new KeyNotFoundException($"There is no {typeof(TEntity).Name} with id {id}.");

        public Task<TEntity> InsertAsync(TEntity entity)
        {
            if (entity.Id is Guid id && id == Guid.Empty)
            {
                entity.Id = (TKey)(object)Guid.NewGuid();
            }
            if (entity is IMultiTenant multiTenant && multiTenant.TenantId == null)
            {
                multiTenant.TenantId = _currentTenant.Id;
            }
            lock (_rows)
            {
                _rows.Add(entity);
            }
            return Task.FromResult(entity);
        }

        /// <summary>
        /// ConcurrencyStamp is never compared, so a stale stamp still replaces the row, and an
        /// unknown Id is silently ignored. ABP's EF Core repository throws a concurrency exception
        /// on a stamp mismatch.
        /// </summary>
        public Task<TEntity> UpdateAsync(TEntity entity)
        {
            lock (_rows)
            {
                var index = _rows.FindIndex(e => e.Id.Equals(entity.Id));
                if (index >= 0)
                {
                    _rows[index] = entity;
                }
            }
            return Task.FromResult(entity);
        }

        public async Task DeleteAsync(TKey id)
        {
            var entity = await FindAsync(id);
            lock (_rows)
            {
                _rows.Remove(entity);
            }
        }

        public async Task<long> CountAsync() => (await GetQueryableAsync()).LongCount();

        public async Task<List<TEntity>> GetPagedListAsync(int skipCount, int maxResultCount, string sorting)
        {
            var query = await GetQueryableAsync();
            return (sorting.IsNullOrWhiteSpace() ? query : query.OrderBy(sorting)).PageBy(skipCount, maxResultCount).ToList();
        }
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; set; }
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }

        IDisposable Change(Guid? id, string name = null);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private readonly AsyncLocal<Guid?> _id = new();

        public Guid? Id => _id.Value;

        /// <summary>
        /// The name argument is ignored in this stub. ABP keeps it as the current tenant's Name.
        /// </summary>
        public IDisposable Change(Guid? id, string name = null)
        {
            var parent = _id.Value;
            _id.Value = id;
            return new DisposeAction(() => _id.Value = parent);
        }
    }

    public class TenantCreatedEto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Dictionary<string, string> Properties { get; } = new();
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
    }

    // Sign-in stand-in: the host and tests set the signed-in user with Change.
    public class CurrentUser : ICurrentUser, ISingletonDependency
    {
        private readonly AsyncLocal<Guid?> _id = new();

        public Guid? Id => _id.Value;

        public IDisposable Change(Guid? id)
        {
            var parent = _id.Value;
            _id.Value = id;
            return new DisposeAction(() => _id.Value = parent);
        }
    }

    public static class CurrentUserExtensions
    {
        public static Guid GetId(this ICurrentUser currentUser) => currentUser.Id ?? throw new InvalidOperationException("No user is signed in.");
    }
}

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork
    {
        Task SaveChangesAsync();
    }

    // Repositories write at once, so there is nothing to flush.
    public class UnitOfWork : IUnitOfWork, ITransientDependency
    {
        public Task SaveChangesAsync() => Task.CompletedTask;
    }

    public class UnitOfWorkAttribute : Attribute
    {
    }
}

namespace Volo.Abp.Settings
{
    public interface ISettingProvider
    {
        Task<string> GetOrNullAsync(string name);
    }

    // Values come from configuration section Settings.
    public class SettingProvider : ISettingProvider, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public SettingProvider(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Only configuration is read. ABP's setting provider also consults setting defaults and
        /// stored global, tenant and user values.
        /// </summary>
        public Task<string> GetOrNullAsync(string name) => Task.FromResult(_configuration["Settings:" + name]);
    }

    public static class SettingProviderExtensions
    {
        public static async Task<bool> IsTrueAsync(this ISettingProvider settingProvider, string name) =>
            string.Equals(await settingProvider.GetOrNullAsync(name), "true", StringComparison.OrdinalIgnoreCase);
    }
}

namespace Volo.Abp.Data
{
    public interface IHasExtraProperties
    {
        Dictionary<string, object> ExtraProperties { get; }
    }

    public interface IHasConcurrencyStamp
    {
        string ConcurrencyStamp { get; set; }
    }

    public static class DataExtensions
    {
        /// <summary>
        /// Every key is copied in this stub, whereas ABP's extension copies only properties defined
        /// for both types in its object extension configuration.
        /// </summary>
        public static void MapExtraPropertiesTo(this IHasExtraProperties source, IHasExtraProperties destination)
        {
            foreach (var property in source.ExtraProperties)
            {
                destination.ExtraProperties[property.Key] = property.Value;
            }
        }

        public static void SetConcurrencyStampIfNotNull(this IHasConcurrencyStamp entity, string concurrencyStamp)
        {
            if (concurrencyStamp != null)
            {
                entity.ConcurrencyStamp = concurrencyStamp;
            }
        }
    }

    public class DataSeedContext
    {
        public Guid? TenantId { get; }

        public Dictionary<string, object> Properties { get; } = new();

        public DataSeedContext(Guid? tenantId = null)
        {
            TenantId = tenantId;
        }

        public DataSeedContext WithProperty(string key, object value)
        {
            Properties[key] = value;
            return this;
        }
    }

    public interface IDataSeeder
    {
        Task SeedAsync(DataSeedContext context);
    }

    // Creates the tenant's admin user once.
    public class DataSeeder : IDataSeeder, ITransientDependency
    {
        private readonly ICurrentTenant _currentTenant;
        private readonly IIdentityUserRepository _userRepository;

        public DataSeeder(ICurrentTenant currentTenant, IIdentityUserRepository userRepository)
        {
            _currentTenant = currentTenant;
            _userRepository = userRepository;
        }

        public async Task SeedAsync(DataSeedContext context)
        {
            using (_currentTenant.Change(context.TenantId))
            {
                if (await _userRepository.GetCountAsync(userName: "admin") == 0)
                {
                    await _userRepository.InsertAsync(new IdentityUser { UserName = "admin", Name = "admin", Email = context.Properties.GetValueOrDefault("AdminEmail") as string });
                }
            }
        }
    }

    public interface IConnectionStringResolver
    {
        Task<string> ResolveAsync(string connectionStringName = null);
    }

    // The current tenant's connection string of that name, else the configuration's.
    public class ConnectionStringResolver : IConnectionStringResolver, ITransientDependency
    {
        private readonly ICurrentTenant _currentTenant;
        private readonly ITenantRepository _tenantRepository;
        private readonly IConfiguration _configuration;

        public ConnectionStringResolver(ICurrentTenant currentTenant, ITenantRepository tenantRepository, IConfiguration configuration)
        {
            _currentTenant = currentTenant;
            _tenantRepository = tenantRepository;
            _configuration = configuration;
        }

        public async Task<string> ResolveAsync(string connectionStringName = null)
        {
            connectionStringName ??= "Default";
            var tenant = _currentTenant.Id == null ? null : await _tenantRepository.FindAsync(_currentTenant.Id.Value);
            return tenant?.ConnectionStrings.GetValueOrDefault(connectionStringName) ?? _configuration.GetConnectionString(connectionStringName);
        }
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData);
    }

    // Hands the event to the in-process handlers of its type.
    public class DistributedEventBus : IDistributedEventBus, ITransientDependency
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<DistributedEventBus> _logger;

        public DistributedEventBus(IServiceProvider serviceProvider, ILogger<DistributedEventBus> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public async Task PublishAsync<TEvent>(TEvent eventData)
        {
            _logger.LogInformation("Publishing {EventType}", typeof(TEvent).Name);
            // ABP's bus can defer publishing until the unit of work completes. Here handlers run
            // at once, awaited one after another, so a throwing handler fails the publish and the
            // later handlers do not run.
            foreach (var handler in _serviceProvider.GetServices<IDistributedEventHandler<TEvent>>())
            {
                await handler.HandleEventAsync(eventData);
            }
        }
    }
}

namespace Volo.Abp.BackgroundJobs
{
    public enum BackgroundJobPriority
    {
        Normal = 15
    }

    public interface IAsyncBackgroundJob<in TArgs>
    {
        Task ExecuteAsync(TArgs args);
    }
}

namespace Volo.Abp.AuditLogging
{
    public class AuditLog : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public DateTime ExecutionTime { get; set; }
    }
}
