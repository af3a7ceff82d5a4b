/*
 * Transfer shapes for the registered Y, W and K stations and for the W and K rules. Each read DTO
 * gets its Id from EntityDto<Guid> and otherwise has the same fields as its entity. Each
 * CreateUpdate DTO has those fields without an Id, so an update takes the key separately.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.TestRoom.Clients.Dtos
{
    public class YClientDto : EntityDto<Guid>
    {
        /// <summary>
        /// Code is matched against a record's Machine or DeviceNo to find the station's Name.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class CreateUpdateYClientDto
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class WClientDto : EntityDto<Guid>
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class CreateUpdateWClientDto
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class KClientDto : EntityDto<Guid>
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class CreateUpdateKClientDto
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}

namespace Zalvotia.Ics.TestRoom.Rules.Dtos
{
    public class WRuleDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }

    public class CreateUpdateWRuleDto
    {
        public string Name { get; set; }
    }

    public class KRuleDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }

    public class CreateUpdateKRuleDto
    {
        public string Name { get; set; }
    }
}
