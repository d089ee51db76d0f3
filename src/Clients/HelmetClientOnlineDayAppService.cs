/*
 * Serves read-only queries over per-day online records of helmet clients, built on ABP's
 * ReadOnlyAppService, which supplies get-by-id and the paged list. The paged list is narrowed
 * through CreateFilteredQueryAsync by optional client and day filters. GetAllListAsync instead
 * returns one client's whole history, sorted by day.
 */
using Zalvotia.Ics.Helmet.Clients.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Linq;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Helmet.Clients;


namespace Zalvotia.Ics.Helmet.Clients
{
    public class HelmetClientOnlineDayAppService : ReadOnlyAppService<HelmetClientOnlineDay, HelmetClientOnlineDayDto, Guid, HelmetClientOnlineDayGetListInput>, IHelmetClientOnlineDayAppService
    {
        private readonly IHelmetClientOnlineDayRepository _repository;

        public HelmetClientOnlineDayAppService( IHelmetClientOnlineDayRepository repository) 
            : base(repository)
        {
             _repository = repository;
        }

         public virtual async Task<ListResultDto<HelmetClientOnlineDayDto>> GetAllListAsync(Guid clientId)
        {
            // The client filter runs in the repository, then the sort by Day ascending runs in
            // memory; a client with no records yields an empty list.
            var list = (await Repository.GetListAsync(_ => _.ClientId == clientId)).OrderBy(x=>x.Day).ToList();
            return new ListResultDto<HelmetClientOnlineDayDto>(ObjectMapper.Map<List<HelmetClientOnlineDay>, List<HelmetClientOnlineDayDto>>(list));
        }

        protected override async Task<IQueryable<HelmetClientOnlineDay>> CreateFilteredQueryAsync(HelmetClientOnlineDayGetListInput input)
        {
            // Each WhereIf adds its condition only when the input value is present, so with
            // neither set the base query passes through unchanged, and with both set only that
            // client's record for that exact day matches.
            return (await base.CreateFilteredQueryAsync(input))
                .WhereIf(input.ClientId.HasValue, x=> x.ClientId == input.ClientId)
                .WhereIf(input.Day.HasValue, x=> x.Day == input.Day)
                ;
        }
    }
}
