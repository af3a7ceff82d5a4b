using System;
using Volo.Abp.Domain.Entities;

namespace Zalvotia.Ics.TestRoom.Clients
{
    /// <summary>A registered Y station; its Code is the Machine of its records.</summary>
    public class YClient : Entity<Guid>
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A registered W station; its Code is the Machine of its records.</summary>
    public class WClient : Entity<Guid>
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A registered K station; its Code is the DeviceNo of its records.</summary>
    public class KClient : Entity<Guid>
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}

namespace Zalvotia.Ics.TestRoom.Rules
{
    public class WRule : Entity<Guid>
    {
        public string Name { get; set; }
    }

    public class KRule : Entity<Guid>
    {
        public string Name { get; set; }
    }
}
