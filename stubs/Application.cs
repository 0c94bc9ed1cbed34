// Stand-in for ABP's application layer (Volo.Abp.Ddd.Application, Volo.Abp.ObjectExtending, Volo.Abp.AutoMapper): app service base, DTOs and object mapping.
using System;
using System.Collections.Generic;
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectExtending;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Settings;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // In this stub every IRepository resolves to the in-memory repository. In ABP,
            // repositories come from a database provider module instead.
            context.Services.AddTransient(typeof(IRepository<,>), typeof(InMemoryRepository<,>));
            Configure<AbpAutoMapperOptions>(options => options.AddMaps<AbpDddApplicationModule>());
        }

        // MS DI does no property injection: each app service is built by a factory that sets LazyServiceProvider.
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            for (var i = 0; i < services.Count; i++)
            {
                var type = services[i].IsKeyedService ? null : services[i].ImplementationType;
                if (type == null || !typeof(ApplicationService).IsAssignableFrom(type))
                {
                    continue;
                }

                services[i] = ServiceDescriptor.Describe(services[i].ServiceType, provider =>
                {
                    var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, type);
                    service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                    return service;
                }, services[i].Lifetime);
            }
        }
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService
    {
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

        protected Type LocalizationResource { get; set; }

        protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();

        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();

        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();

        /// <summary>
        /// In this stub this is the registered IUnitOfWork, whose save does nothing. ABP gives the
        /// ambient unit of work of its unit-of-work manager, which can be null.
        /// </summary>
        protected IUnitOfWork CurrentUnitOfWork => LazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

        protected ISettingProvider SettingProvider => LazyServiceProvider.LazyGetRequiredService<ISettingProvider>();
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public class ExtensibleEntityDto<TKey> : ExtensibleObject
    {
        public TKey Id { get; set; }
    }

    public class ListResultDto<T>
    {
        /// <summary>
        /// A null list stays null here. ABP's ListResultDto returns an empty list for unset Items.
        /// </summary>
        public IReadOnlyList<T> Items { get; set; }

        public ListResultDto(IReadOnlyList<T> items)
        {
            Items = items;
        }
    }

    public class PagedResultDto<T> : ListResultDto<T>
    {
        public long TotalCount { get; set; }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items)
        {
            TotalCount = totalCount;
        }
    }

    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }

        public int MaxResultCount { get; set; } = 10;

        public string Sorting { get; set; }
    }
}

namespace Volo.Abp.ObjectExtending
{
    public class ExtensibleObject : IHasExtraProperties
    {
        public Dictionary<string, object> ExtraProperties { get; set; } = new();
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<Assembly> Assemblies { get; } = new();

        /// <summary>
        /// The validate flag is ignored in this stub. In ABP, true makes the mapping configuration
        /// of that assembly get validated.
        /// </summary>
        public void AddMaps<TModule>(bool validate = false)
        {
            Assemblies.Add(typeof(TModule).Assembly);
        }
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }

    public class AutoMapperObjectMapper : IObjectMapper, ISingletonDependency
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IOptions<AbpAutoMapperOptions> options)
        {
            _mapper = new MapperConfiguration(configuration => configuration.AddMaps(options.Value.Assemblies)).CreateMapper();
        }

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);
    }
}
