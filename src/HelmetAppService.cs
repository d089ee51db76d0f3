/*
 * Base for application services here, pointing localization at HelmetResource and object mapping
 * at this module's AutoMapper maps.
 */
using Zalvotia.Ics.Helmet.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Helmet;

/* Inherit your application services from this class.
 */
public abstract class HelmetAppService : ApplicationService
{
    protected HelmetAppService()
    {
        LocalizationResource = typeof(HelmetResource);
        ObjectMapperContext = typeof(HelmetApplicationModule);
    }
}
