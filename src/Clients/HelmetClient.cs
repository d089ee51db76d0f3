/*
 * Clients are helmets or forklifts, each tenant-scoped and identified by a device Code, with
 * settings and per-day online rows beside them, all kept by in-memory repositories. The client
 * service filters and checks permission by client kind and fills each listed client's LastRecord
 * from a distributed cache keyed by client id. Online days are read-only through their service and
 * written straight to the repository.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Helmet.Clients.Dtos;
using Zalvotia.Ics.Helmet.Enums;
using Zalvotia.Ics.Helmet.Records.Dtos;

namespace Zalvotia.Ics.Helmet.Clients
{
    /// <summary>
    /// TenantId is filled from the current tenant on create, and the repository hides rows of other
    /// tenants while the multi-tenant filter is on; Code is matched against HelmetRecord.DeviceNo,
    /// as the example and tests pair them.
    /// </summary>
    public class HelmetClient : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Defaults to Helmet, the enum's zero value, so a create DTO without ClientType makes a
        /// helmet.
        /// </summary>
        public HelmetClientType ClientType { get; set; }
    }

    public class HelmetClientSetting : Entity<Guid>;

    /// <summary>
    /// One row per client and day online; nothing shown stops duplicates, and the tests expect a
    /// client's days back in ascending order.
    /// </summary>
    public class HelmetClientOnlineDay : Entity<Guid>
    {
        public Guid ClientId { get; set; }
        public DateTime Day { get; set; }
    }

    public interface IHelmetClientRepository : IRepository<HelmetClient, Guid>;

    public interface IHelmetClientSettingRepository : IRepository<HelmetClientSetting, Guid>;

    public interface IHelmetClientOnlineDayRepository : IRepository<HelmetClientOnlineDay, Guid>;

    public class HelmetClientRepository(IServiceProvider serviceProvider) : MemoryDbRepository<HelmetClient>(serviceProvider), IHelmetClientRepository;

    public class HelmetClientSettingRepository(IServiceProvider serviceProvider)
        : MemoryDbRepository<HelmetClientSetting>(serviceProvider), IHelmetClientSettingRepository;

    public class HelmetClientOnlineDayRepository(IServiceProvider serviceProvider)
        : MemoryDbRepository<HelmetClientOnlineDay>(serviceProvider), IHelmetClientOnlineDayRepository;

    public interface IHelmetClientAppService
        : ICrudAppService<HelmetClientDto, Guid, HelmetClientRequestDto, CreateUpdateHelmetClientDto, CreateUpdateHelmetClientDto>
    {
        /// <summary>
        /// Lists every client of the given kind, unpaged; a client with no cache entry gets a null
        /// LastRecord.
        /// </summary>
        Task<ListResultDto<HelmetClientDto>> GetAllListAsync(HelmetClientType clientType = HelmetClientType.Helmet);
    }

    public interface IHelmetClientSettingAppService : ICrudAppService<HelmetClientSettingDto, Guid, PagedAndSortedResultRequestDto,
        CreateUpdateHelmetClientSettingDto, CreateUpdateHelmetClientSettingDto>
    {
        Task<ListResultDto<HelmetClientSettingDto>> GetAllListAsync();
    }

    public interface IHelmetClientOnlineDayAppService : IReadOnlyAppService<HelmetClientOnlineDayDto, Guid, HelmetClientOnlineDayGetListInput>
    {
        Task<ListResultDto<HelmetClientOnlineDayDto>> GetAllListAsync(Guid clientId);
    }
}

namespace Zalvotia.Ics.Helmet.Clients.Dtos
{
    public class HelmetClientDto : EntityDto<Guid>
    {
        public string Code { get; set; }
        public HelmetClientType ClientType { get; set; }
        /// <summary>
        /// Filled from IDistributedCache&lt;HelmetClientLastRecordCto, Guid&gt; by client id; null
        /// when no entry is cached.
        /// </summary>
        public HelmetRecordDto LastRecord { get; set; }
    }

    public class CreateUpdateHelmetClientDto
    {
        public string Code { get; set; }
        public HelmetClientType ClientType { get; set; }
    }

    public class HelmetClientRequestDto : PagedAndSortedResultRequestDto
    {
        /// <summary>
        /// Defaults to Helmet, so GetListAsync(new()) lists helmets only, and asking for forklifts
        /// needs the forklift permission.
        /// </summary>
        public HelmetClientType ClientType { get; set; }
    }

    public class HelmetClientSettingDto : EntityDto<Guid>;

    public class CreateUpdateHelmetClientSettingDto;

    public class HelmetClientOnlineDayDto : EntityDto<Guid>
    {
        public Guid ClientId { get; set; }
        public DateTime Day { get; set; }
    }

    public class CreateUpdateHelmetClientOnlineDayDto
    {
        public Guid ClientId { get; set; }
        public DateTime Day { get; set; }
    }

    public class HelmetClientOnlineDayGetListInput : PagedAndSortedResultRequestDto
    {
        /// <summary>
        /// Both filters are optional and skipped when null; a Day filter matches rows of every
        /// client on that day.
        /// </summary>
        public Guid? ClientId { get; set; }
        public DateTime? Day { get; set; }
    }
}

namespace Zalvotia.Ics.Helmet.Clients.Ctos
{
    /// <summary>
    /// Empty item cached by device code string; the tests expect a client update to remove the
    /// entry for its code.
    /// </summary>
    public class HelmetClientCto;

    public class HelmetClientLastRecordCto
    {
        public HelmetRecordDto Record { get; set; }
    }
}
