/*
 * Offers create, read, update, delete and paged list operations for helmet client settings through
 * ABP's CrudAppService. The base class works through the injected settings repository and checks
 * the permission named by the matching policy property before each operation. GetAllListAsync adds
 * an unpaged listing guarded by the same permission as the paged list.
 */
using Zalvotia.Ics.Helmet.Clients.Dtos;
using System;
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
    public class HelmetClientSettingAppService : CrudAppService<HelmetClientSetting, HelmetClientSettingDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateHelmetClientSettingDto, CreateUpdateHelmetClientSettingDto>, IHelmetClientSettingAppService
    {
        private readonly IHelmetClientSettingRepository _repository;

        /// <summary>
        /// Both reads share one permission, while each write needs its own child permission, so
        /// renaming a value here changes which granted permission unlocks that call.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Ics.Helmet.HelmetClientSetting";
        protected override string GetListPolicyName { get; set; } = "Ics.Helmet.HelmetClientSetting";
        protected override string CreatePolicyName { get; set; } = "Ics.Helmet.HelmetClientSetting.Create";
        protected override string UpdatePolicyName { get; set; } = "Ics.Helmet.HelmetClientSetting.Update";
        protected override string DeletePolicyName { get; set; } = "Ics.Helmet.HelmetClientSetting.Delete";

        public HelmetClientSettingAppService( IHelmetClientSettingRepository repository) 
            : base(repository)
        {
             _repository = repository;
        }

        
         public virtual async Task<ListResultDto<HelmetClientSettingDto>> GetAllListAsync()
        {
            // Checks the list permission before touching the repository, so an unauthorized caller
            // gets no data loaded.
            await CheckGetListPolicyAsync();
            var list = await _repository.GetListAsync();
            // Maps with the same mapping the paged list uses, so both listings return identically
            // shaped items, just without paging.
            return new ListResultDto<HelmetClientSettingDto> (await MapToGetListOutputDtosAsync(list));
        }

    }
}
