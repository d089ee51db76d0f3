/*
 * Provides create, read, update, delete and list operations for HelmetClient entities on top of
 * ABP's CrudAppService, and picks the permission policy for each call from the client type. Each
 * overridden operation writes the matching policy name into the base class's policy property
 * before delegating, and the base then checks that policy. Get, update and delete load the entity
 * first because the type comes from stored data, while list and create read it from the input.
 * List results get each client's last record from a distributed cache keyed by client id.
 */
using Zalvotia.Ics.Helmet.Clients.Ctos;
using Zalvotia.Ics.Helmet.Clients.Dtos;
using Zalvotia.Ics.Helmet.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;

namespace Zalvotia.Ics.Helmet.Clients;

public class HelmetClientAppService : CrudAppService<
    HelmetClient, 
    HelmetClientDto,
    Guid,
    HelmetClientRequestDto,
    CreateUpdateHelmetClientDto,
    CreateUpdateHelmetClientDto>, IHelmetClientAppService
{
    /// <summary>
    /// Used by GetAllListAsync for a query filtered by client type with no paging.
    /// </summary>
    private readonly IHelmetClientRepository _repository;

    /// <summary>
    /// Holds the latest record for each client id and is read only while mapping list output.
    /// </summary>
    private readonly IDistributedCache<HelmetClientLastRecordCto, Guid> _lastRecordCache;

    /// <summary>
    /// These are the helmet defaults; every public operation overwrites the relevant one before
    /// delegating, so any type other than Helmet switches to the Ics.Forklift prefix.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Ics.Helmet.HelmetClient";
    protected override string GetListPolicyName { get; set; } = "Ics.Helmet.HelmetClient";
    protected override string CreatePolicyName { get; set; } = "Ics.Helmet.HelmetClient.Create";
    protected override string UpdatePolicyName { get; set; } = "Ics.Helmet.HelmetClient.Update";
    protected override string DeletePolicyName { get; set; } = "Ics.Helmet.HelmetClient.Delete";

    public HelmetClientAppService(IHelmetClientRepository repository,
        IDistributedCache<HelmetClientLastRecordCto, Guid> lastRecordCache) : base(repository)
    {
        _repository = repository;
        _lastRecordCache = lastRecordCache;
    }

    protected override async Task<IQueryable<HelmetClient>> CreateFilteredQueryAsync(HelmetClientRequestDto input)
    {
        var queryable = await base.CreateFilteredQueryAsync(input);
        // Exact match on the requested type, so one page never mixes helmet and forklift clients.
        queryable = queryable.Where(x => x.ClientType == input.ClientType);
        return queryable;
    }

    public override async Task<HelmetClientDto> GetAsync(Guid id)
    {
        // Loads the entity to read its stored type, so an unknown id fails here before the base
        // lookup runs.
        var entity = await GetEntityByIdAsync(id);
        GetPolicyName = entity.ClientType == HelmetClientType.Helmet ? "Ics.Helmet.HelmetClient" : "Ics.Forklift.HelmetClient";
        return await base.GetAsync(id);
    }

    public override async Task<PagedResultDto<HelmetClientDto>> GetListAsync(HelmetClientRequestDto input)
    {
        GetListPolicyName = input.ClientType == HelmetClientType.Helmet ? "Ics.Helmet.HelmetClient" : "Ics.Forklift.HelmetClient";
        return await base.GetListAsync(input);
    }

    public override async Task<HelmetClientDto> CreateAsync(CreateUpdateHelmetClientDto input)
    {
        CreatePolicyName = input.ClientType == HelmetClientType.Helmet ? "Ics.Helmet.HelmetClient.Create" : "Ics.Forklift.HelmetClient.Create";
        return await base.CreateAsync(input);
    }

    public override async Task<HelmetClientDto> UpdateAsync(Guid id, CreateUpdateHelmetClientDto input)
    {
        var entity = await GetEntityByIdAsync(id);
        UpdatePolicyName = entity.ClientType == HelmetClientType.Helmet ? "Ics.Helmet.HelmetClient.Update" : "Ics.Forklift.HelmetClient.Update";
        return await base.UpdateAsync(id, input);
    }

    public override async Task DeleteAsync(Guid id)
    {
        var entity = await GetEntityByIdAsync(id);
        DeletePolicyName = entity.ClientType == HelmetClientType.Helmet ? "Ics.Helmet.HelmetClient.Delete" : "Ics.Forklift.HelmetClient.Delete";
        await base.DeleteAsync(id);
    }

    protected override async Task<List<HelmetClientDto>> MapToGetListOutputDtosAsync(List<HelmetClient> entities)
    {
        var result = await base.MapToGetListOutputDtosAsync(entities);

        foreach(var client in result)
        {
            // One cache lookup per client; a miss leaves LastRecord null instead of failing.
            var lastRecord = await _lastRecordCache.GetAsync(client.Id);
            client.LastRecord = lastRecord?.Record;
        }

        return result;
    }

    public virtual async Task<ListResultDto<HelmetClientDto>> GetAllListAsync(HelmetClientType clientType = HelmetClientType.Helmet)
    {
        GetListPolicyName = clientType == HelmetClientType.Helmet ? "Ics.Helmet.HelmetClient" : "Ics.Forklift.HelmetClient";
        // The check is made here because this method is not a base CRUD operation.
        await CheckGetListPolicyAsync();

        // There is no paging or sorting, so every client of this type is returned.
        var entities = await _repository.GetListAsync(x => x.ClientType == clientType);

        return new ListResultDto<HelmetClientDto>(
            await MapToGetListOutputDtosAsync(entities)
        );
    }
}
