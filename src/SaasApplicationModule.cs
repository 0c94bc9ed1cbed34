/*
 * Module setup for the application layer. It declares the ABP modules this layer depends on and
 * registers this assembly's AutoMapper profiles. It then re-registers every class here that
 * carries ExposeServices, so that class replaces earlier registrations for the service types it
 * exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Account;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.FeatureManagement;
using Volo.Abp.Identity;
using Volo.Abp.Modularity;
using Volo.Abp.PermissionManagement;
using Volo.Abp.SettingManagement;
using Volo.Abp.TenantManagement;

namespace Weltenex.Saas;

[DependsOn(
    typeof(SaasDomainModule),
    typeof(AbpAccountApplicationModule),
    typeof(SaasApplicationContractsModule),
    typeof(AbpIdentityApplicationModule),
    typeof(AbpPermissionManagementApplicationModule),
    typeof(AbpTenantManagementApplicationModule),
    typeof(AbpFeatureManagementApplicationModule),
    typeof(AbpSettingManagementApplicationModule)
    )]
public class SaasApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpAutoMapperOptions>(options =>
        {
            // Profiles from this assembly are added without AutoMapper configuration validation,
            // so unmapped members do not fail at startup.
            options.AddMaps<SaasApplicationModule>(validate: false);
        });

        replaceFrameworkService(context);
    }


    private void replaceFrameworkService(ServiceConfigurationContext context)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();

        // The false argument means only types that declare ExposeServices themselves are picked,
        // not types that inherit it from a base class.
        IEnumerable<Type> serviceTypes = assembly.GetTypes().Where(w => w.IsDefined(typeof(ExposeServicesAttribute), false));

        foreach (Type item in serviceTypes)
        {
            ExposeServicesAttribute exposeServices = item.GetCustomAttribute<ExposeServicesAttribute>();
            foreach (var service in exposeServices.ServiceTypes)
            {
                // The lifetime comes from the marker interface: transient or singleton as marked,
                // and transient for anything else. Replace drops the first existing registration
                // of the service type and adds this one in its place.
                if (typeof(ITransientDependency).IsAssignableFrom(item))
                    context.Services.Replace(ServiceDescriptor.Transient(service, item));
                else if (typeof(ISingletonDependency).IsAssignableFrom(item))
                    context.Services.Replace(ServiceDescriptor.Singleton(service, item));
                else
                    context.Services.Replace(ServiceDescriptor.Transient(service, item));
            }
        }
    }
}
