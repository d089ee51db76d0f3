/*
 * Read-only service for helmet records that adds a track query returning one client's time-ordered
 * positions over a range of days.
 */
using Zalvotia.Ics.Helmet.Clients;
using Zalvotia.Ics.Helmet.Records.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Helmet.Records;

public class HelmetRecordAppService(IHelmetRecordRepository repository, IHelmetClientRepository clientRepository)
    : ReadOnlyAppService<HelmetRecord, HelmetRecordDto, Guid, PagedAndSortedResultRequestDto>(repository),
    IHelmetRecordAppService
{
    private readonly IHelmetRecordRepository _repository = repository;
    private readonly IHelmetClientRepository _clientRepository = clientRepository;

    protected override string GetPolicyName { get; set; } = "Ics.Helmet.HelmetRecord";
    protected override string GetListPolicyName { get; set; } = "Ics.Helmet.HelmetRecord";

    public async Task<ListResultDto<HelmetLngLatDto>> GetAllListAsync(HelmetRecordRequestDto input)
    {
        await CheckGetListPolicyAsync();

        // GetAsync fails for an unknown client Id; the client's code and tenant drive the record
        // query.
        var client = await _clientRepository.GetAsync(input.ClientId);
        // Records are read in the client's own tenant, which may differ from the caller's.
        using (CurrentTenant.Change(client.TenantId))
        {
            // Whole days are covered: start 15:00 on day 1 and end 08:00 on day 3 give midnight of
            // day 1 up to but excluding midnight after day 3.
            var query = (await _repository.GetQueryableAsync())
             .Where(x => x.DeviceNo == client.Code && x.RecordTime >= input.StartTime.Date && x.RecordTime < input.EndTime.Date.AddDays(1))
             .OrderBy(x => x.RecordTime);
            var entities = await _repository.AsyncExecuter.ToListAsync(query);

            // Coordinates are filtered in memory after loading, keeping only longitude above 100
            // and latitude above 0.
            var list = entities.Where(x => x.Lng > 100 && x.Lat > 0).Select(entity => new HelmetLngLatDto
            {
                RecordTime = entity.RecordTime,
                Lng = entity.Lng,
                Lat = entity.Lat
            }).ToList();

            return new(list);
        }
    }
}
