/*
 * Wires the application layer onto the domain, contracts, DDD application and AutoMapper modules
 * and registers this assembly's AutoMapper profiles.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Zalvotia.Ics.Helmet;
using AutoMapper;

namespace Zalvotia.Ics.Helmet;

[DependsOn(
    typeof(HelmetDomainModule),
    typeof(HelmetApplicationContractsModule),
    typeof(AbpDddApplicationModule),
     typeof(AbpAutoMapperModule)
    )]
public class HelmetApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<HelmetApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate set, the maps are checked when configuration is built, so an unmapped
            // member surfaces as an error.
            options.AddMaps<HelmetApplicationModule>(validate: true);
        });
    }
}
