/*
 * Exposes create, read, update, delete and paged list operations for helmet areas through ABP's
 * CrudAppService. The base class runs each operation against the injected area repository, and
 * first checks the permission named by the matching policy property. Two extra methods read that
 * same repository directly: one returns the highest area Index, the other the full unpaged list.
 */
using Zalvotia.Ics.Helmet.Areas.Dtos;
using System;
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
using Zalvotia.Ics.Helmet.Areas;
using Zalvotia.Ics.Helmet.Clients;


namespace Zalvotia.Ics.Helmet.Areas
{
    public class HelmetAreaAppService : CrudAppService<HelmetArea, HelmetAreaDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateHelmetAreaDto, CreateUpdateHelmetAreaDto>, IHelmetAreaAppService
    {
        private readonly IHelmetAreaRepository _repository;
        private readonly IHelmetClientRepository _clientRepository;

        /// <summary>
        /// Get and GetList share one permission, while create, update and delete each need their
        /// own child permission, which the base class checks before the operation runs.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Ics.Helmet.HelmetArea";
        protected override string GetListPolicyName { get; set; } = "Ics.Helmet.HelmetArea";
        protected override string CreatePolicyName { get; set; } = "Ics.Helmet.HelmetArea.Create";
        protected override string UpdatePolicyName { get; set; } = "Ics.Helmet.HelmetArea.Update";
        protected override string DeletePolicyName { get; set; } = "Ics.Helmet.HelmetArea.Delete";

        public HelmetAreaAppService( IHelmetAreaRepository repository
             , IHelmetClientRepository clientRepository
            ) 
            : base(repository)
        {
             _repository = repository;
            _clientRepository = clientRepository;
        }

        public async Task<int> GetMaxIndexAsynx()
        {
            var queryable = await _repository.GetQueryableAsync();
            // Projecting to int? makes MaxAsync yield null on an empty table instead of throwing,
            // so no areas gives 0 and areas with Index 3 and 7 give 7.
            var max = await _repository.AsyncExecuter.MaxAsync(queryable.Select(x => (int?)x.Index));
            return max ?? 0;
        }

        public async Task<ListResultDto<HelmetAreaDto>> GetAllListAsync()
        {
            // Uses the same permission as the paged list, so callers who may page areas may also
            // fetch them all.
            await CheckGetListPolicyAsync();
            // Loads every row with no paging or sorting, so the result grows with the table.
            var list = await _repository.GetListAsync();
            return new ListResultDto<HelmetAreaDto>(await MapToGetListOutputDtosAsync(list));
        }
    }
}
