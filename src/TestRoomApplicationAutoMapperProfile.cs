/*
 * Declares the AutoMapper maps between TestRoom entities and their DTOs and event objects for the
 * Y, W and K record families, plus rules and room closures. Maps run from entity to output DTO or
 * ETO, and from create-update DTO to entity.
 */
using AutoMapper;
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Clients.Dtos;
using Zalvotia.Ics.TestRoom.Records;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Zalvotia.Ics.TestRoom.Records.Etos;
using Zalvotia.Ics.TestRoom.Rules;
using Zalvotia.Ics.TestRoom.Rules.Dtos;

namespace Zalvotia.Ics.TestRoom;

public class TestRoomApplicationAutoMapperProfile : Profile
{
    public TestRoomApplicationAutoMapperProfile()
    {
        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */
        CreateMap<YRecord, YRecordDto>()
            .ForMember(x => x.MachineName, options => options.Ignore());
        CreateMap<YDetail, YDetailDto>();
        CreateMap<YClient, YClientDto>();
        // MemberList.Source makes validation require that every member of the input DTO maps onto
        // the entity, rather than that every entity member is covered.
        CreateMap<CreateUpdateYClientDto, YClient>(MemberList.Source);
        // Ignored members such as Details and MachineName stay at their defaults after mapping and
        // must be filled by the caller; ignoring them also lets startup validation pass.
        CreateMap<YRecord, YRecordEto>()
            .ForMember(x => x.MachineName, options => options.Ignore())
            .ForMember(x => x.Details, options => options.Ignore());
        CreateMap<YDetail, YDetailEto>();

        // ClientName is ignored and left for the calling service to set.
        CreateMap<WRecord, WRecordDto>()
            .ForMember(r => r.ClientName, opts => opts.Ignore());
        CreateMap<WDetail, WDetailDto>();
        CreateMap<WClient, WClientDto>();
        CreateMap<CreateUpdateWClientDto, WClient>(MemberList.Source);
        CreateMap<WRule, WRuleDto>();
        CreateMap<CreateUpdateWRuleDto, WRule>(MemberList.Source);
        CreateMap<WRecord, WRecordEto>()
            .ForMember(x => x.Details, options => options.Ignore());
        CreateMap<WDetail, WDetailEto>();

        CreateMap<KRecord, KRecordDto>()
            .ForMember(r => r.ClientName, opts => opts.Ignore());
        CreateMap<KDetail, KDetailDto>();
        CreateMap<KClient, KClientDto>();
        CreateMap<CreateUpdateKClientDto, KClient>(MemberList.Source);
        CreateMap<KRule, KRuleDto>();
        CreateMap<CreateUpdateKRuleDto, KRule>(MemberList.Source);
        CreateMap<KRecord, KRecordEto>()
            .ForMember(x => x.Details, options => options.Ignore());
        CreateMap<KDetail, KDetailEto>();
            
        // Room closures have no event map, only DTO output and create-update input.
        CreateMap<TestRoomClose, TestRoomCloseDto>();
        CreateMap<CreateUpdateTestRoomCloseDto, TestRoomClose>(MemberList.Source);
    }
}
