/*
 * An ABP module with no configuration of its own and no declared dependencies.
 */
using Volo.Abp.Modularity;

namespace Weltenex.Saas;

public class SaasApplicationContractsModule : AbpModule
{
}
