/*
 * Tenant-scoped position readings, each with device number, time, longitude and latitude, kept in
 * memory. Its service reads them page by page and gives one client's track as time and coordinate
 * points over whole days.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Helmet.Records.Dtos;

namespace Zalvotia.Ics.Helmet.Records
{
    public class HelmetRecord : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        /// <summary>
        /// Ties a reading to the client whose Code equals this value.
        /// </summary>
        public string DeviceNo { get; set; }
        public DateTime RecordTime { get; set; }
        public double Lng { get; set; }
        public double Lat { get; set; }
    }

    public interface IHelmetRecordRepository : IRepository<HelmetRecord, Guid>;

    public class HelmetRecordRepository(IServiceProvider serviceProvider) : MemoryDbRepository<HelmetRecord>(serviceProvider), IHelmetRecordRepository;

    /// <summary>
    /// Paging here is unfiltered: the tests count all six readings of the current tenant, and a
    /// reading of another tenant is hidden.
    /// </summary>
    public interface IHelmetRecordAppService : IReadOnlyAppService<HelmetRecordDto, Guid, PagedAndSortedResultRequestDto>
    {
        /// <summary>
        /// Per the tests, the track covers StartTime to the end of EndTime's day, skips readings
        /// with Lng 100 or less or Lat 0, and comes back in ascending RecordTime.
        /// </summary>
        Task<ListResultDto<HelmetLngLatDto>> GetAllListAsync(HelmetRecordRequestDto input);
    }
}

namespace Zalvotia.Ics.Helmet.Records.Dtos
{
    public class HelmetRecordDto : EntityDto<Guid>
    {
        public string DeviceNo { get; set; }
        public DateTime RecordTime { get; set; }
        public double Lng { get; set; }
        public double Lat { get; set; }
    }

    public class HelmetRecordRequestDto
    {
        public Guid ClientId { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// The last whole day included; a reading exactly at the following midnight is excluded.
        /// </summary>
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// A track point, without device number or id.
    /// </summary>
    public class HelmetLngLatDto
    {
        public DateTime RecordTime { get; set; }
        public double Lng { get; set; }
        public double Lat { get; set; }
    }
}

namespace Zalvotia.Ics.Helmet.Records.Etos
{
    public class HelmetRecordEto;
}
