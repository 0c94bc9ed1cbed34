using Weltenex.Saas.Localization;
using Volo.Abp.Application.Services;

namespace Weltenex.Saas;

/* Inherit your application services from this class.
 */
public abstract class SaasAppService : ApplicationService
{
    protected SaasAppService()
    {
        // Lets L in derived services resolve text from SaasResource.
        LocalizationResource = typeof(SaasResource);
    }
}
