/*
 * Alarm record entity and DTO types that carry nothing beyond a Guid Id.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;

namespace Zalvotia.Ics.Helmet.Alarms
{
    public class HelmetAlarmRecord : Entity<Guid>;
}

namespace Zalvotia.Ics.Helmet.Alarms.Dtos
{
    public class HelmetAlarmRecordDto : EntityDto<Guid>;

    public class CreateUpdateHelmetAlarmRecordDto;
}
