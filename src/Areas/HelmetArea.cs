/*
 * Area entity holding one integer Index, kept by an in-memory repository and served by a CRUD
 * contract that also gives the highest index and an unpaged list of all areas. One DTO serves both
 * create and update.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Zalvotia.Ics.Helmet.Areas.Dtos;

namespace Zalvotia.Ics.Helmet.Areas
{
    public class HelmetArea : Entity<Guid>
    {
        public int Index { get; set; }
    }

    public interface IHelmetAreaRepository : IRepository<HelmetArea, Guid>;

    public class HelmetAreaRepository(IServiceProvider serviceProvider) : MemoryDbRepository<HelmetArea>(serviceProvider), IHelmetAreaRepository;

    public interface IHelmetAreaAppService
        : ICrudAppService<HelmetAreaDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateHelmetAreaDto, CreateUpdateHelmetAreaDto>
    {
        /// <summary>
        /// Gives 0 when no area exists, per the startup test, and 7 for areas indexed 7 and 3
        /// whatever the insert order.
        /// </summary>
        Task<int> GetMaxIndexAsynx();
        Task<ListResultDto<HelmetAreaDto>> GetAllListAsync();
    }
}

namespace Zalvotia.Ics.Helmet.Areas.Dtos
{
    public class HelmetAreaDto : EntityDto<Guid>
    {
        public int Index { get; set; }
    }

    public class CreateUpdateHelmetAreaDto
    {
        public int Index { get; set; }
    }
}
