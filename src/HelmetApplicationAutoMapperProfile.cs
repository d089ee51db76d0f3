/*
 * Declares the AutoMapper maps the application layer uses, from entities to their read and event
 * types and from create/update inputs back to entities. The module adds these maps with validation
 * on, so each map must cover its checked members or configuration validation fails.
 */
using Zalvotia.Ics.Helmet.Alarms;
using Zalvotia.Ics.Helmet.Alarms.Dtos;
using Zalvotia.Ics.Helmet.Areas;
using Zalvotia.Ics.Helmet.Areas.Dtos;
using Zalvotia.Ics.Helmet.Clients;
using Zalvotia.Ics.Helmet.Clients.Ctos;
using Zalvotia.Ics.Helmet.Clients.Dtos;
using Zalvotia.Ics.Helmet.Records;
using Zalvotia.Ics.Helmet.Records.Dtos;
using Zalvotia.Ics.Helmet.Records.Etos;
using AutoMapper;

namespace Zalvotia.Ics.Helmet;

public class HelmetApplicationAutoMapperProfile : Profile
{
    public HelmetApplicationAutoMapperProfile()
    {

        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */
        CreateMap<HelmetRecord, HelmetRecordDto>();
        CreateMap<HelmetRecord, HelmetRecordEto>();

        // LastRecord is ignored, so mapping leaves it unset and validation needs no source for it;
        // callers fill it themselves.
        CreateMap<HelmetClient, HelmetClientDto>().ForMember(_ => _.LastRecord, ops => ops.Ignore());
        CreateMap<HelmetClient, HelmetClientCto>();
        // MemberList.Source makes validation check that every input property maps to a target, not
        // that every entity property is filled.
        CreateMap<CreateUpdateHelmetClientDto, HelmetClient>(MemberList.Source);

        CreateMap<HelmetArea, HelmetAreaDto>();
        CreateMap<CreateUpdateHelmetAreaDto, HelmetArea>(MemberList.Source);

        CreateMap<HelmetAlarmRecord, HelmetAlarmRecordDto>();
        CreateMap<CreateUpdateHelmetAlarmRecordDto, HelmetAlarmRecord>(MemberList.Source);

        CreateMap<HelmetClientSetting, HelmetClientSettingDto>();
        CreateMap<CreateUpdateHelmetClientSettingDto, HelmetClientSetting>(MemberList.Source);

        CreateMap<HelmetClientOnlineDay, HelmetClientOnlineDayDto>();
        CreateMap<CreateUpdateHelmetClientOnlineDayDto, HelmetClientOnlineDay>(MemberList.Source);
    }
}
