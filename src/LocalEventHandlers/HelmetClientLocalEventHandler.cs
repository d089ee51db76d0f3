/*
 * Reacts to any change to a HelmetClient by rejecting a code another client already uses, across
 * all tenants, then evicting the cached client for that code. The duplicate check runs first, so a
 * clash throws before the cache is touched and the error propagates to whatever raised the change.
 */
using Zalvotia.Ics.Helmet.Clients;
using Zalvotia.Ics.Helmet.Clients.Ctos;
using Zalvotia.Ics.Helmet.Localization;
using Microsoft.Extensions.Localization;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Data;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Helmet.LocalEventHandlers;

public class HelmetClientLocalEventHandler
    : ILocalEventHandler<EntityChangedEventData<HelmetClient>>,
    ITransientDependency
{
    private readonly ICurrentTenant CurrentTenant;
    private readonly IDataFilter DataFilter;
    private readonly IStringLocalizer<HelmetResource> L;

    private readonly IDistributedCache<HelmetClientCto, string> _clientCache;

    private readonly IHelmetClientRepository ClientRepository;

    public HelmetClientLocalEventHandler(
        ICurrentTenant currentTenant,
        IDataFilter dataFilter,
        IStringLocalizer<HelmetResource> localizer,
        IDistributedCache<HelmetClientCto, string> clientCache,
        IHelmetClientRepository clientRepository)
    {
        CurrentTenant = currentTenant;
        DataFilter = dataFilter;
        L = localizer;
        _clientCache = clientCache;
        ClientRepository = clientRepository;
    }

    public virtual async Task HandleEventAsync(EntityChangedEventData<HelmetClient> eventData)
    {
        var entity = eventData.Entity;
        // With the multi-tenant filter off the search spans every tenant, so codes must be unique
        // system-wide; the entity's own Id is excluded so saving it again is no clash.
        using (DataFilter.Disable<IMultiTenant>())
        {
            var queryable = (await ClientRepository.GetQueryableAsync())
              .Where(_ => _.Code == entity.Code && _.Id != entity.Id);

            if (await ClientRepository.AsyncExecuter.AnyAsync(queryable))
                throw new UserFriendlyException(L["设备号[{0}]被占用！", entity.Code]);
        }

        // Switching to the host context removes the entry under its host-level key rather than one
        // scoped to the current tenant.
        using (CurrentTenant.Change(null))
        {
            await _clientCache.RemoveAsync(entity.Code);
        }

    }
}
