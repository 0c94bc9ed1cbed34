using AutoMapper;
using Weltenex.Saas.Identity;
using Volo.Abp.AutoMapper;

namespace Weltenex.Saas;

public class SaasApplicationAutoMapperProfile : Profile
{
    /// <summary>
    /// No maps are set here; AddMaps in the module still scans this assembly for profiles.
    /// </summary>
    public SaasApplicationAutoMapperProfile()
    {

        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */

    }
}
