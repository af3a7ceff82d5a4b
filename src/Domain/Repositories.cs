/*
 * Repository contracts built on ABP's generic IRepository, one per entity. A few add lookups: the
 * detail lines of a parent record, and for clients a lookup by code and the list of all codes.
 * Each added query is implemented in the EF Core repositories.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.TestRoom.Records
{
    public interface IYRecordRepository : IRepository<YRecord, Guid>
    {
    }

    public interface IYDetailRepository : IRepository<YDetail, Guid>
    {
        /// <summary>The details of one record, ordered by Index.</summary>
        Task<List<YDetail>> GetListByParentIdAsync(Guid recordId);
    }

    public interface IWRecordRepository : IRepository<WRecord, Guid>
    {
    }

    public interface IWDetailRepository : IRepository<WDetail, Guid>
    {
        /// <summary>The details of one record, ordered by Index.</summary>
        Task<List<WDetail>> GetListByParentIdAsync(Guid recordId);
    }

    public interface IKRecordRepository : IRepository<KRecord, Guid>
    {
    }

    public interface IKDetailRepository : IRepository<KDetail, Guid>
    {
    }

    public interface ITestRoomCloseRepository : IRepository<TestRoomClose, Guid>
    {
    }
}

namespace Zalvotia.Ics.TestRoom.Clients
{
    public interface IYClientRepository : IRepository<YClient, Guid>
    {
        /// <summary>The client with that code, or null.</summary>
        Task<YClient> GetCacheAsync(string code);
        /// <summary>
        /// Every client's code, one per row; duplicates stay and order is not fixed.
        /// </summary>
        Task<string[]> GetCodeArrayAsync();
    }

    public interface IWClientRepository : IRepository<WClient, Guid>
    {
        /// <summary>The client with that code, or null.</summary>
        Task<WClient> GetCacheAsync(string code);
        Task<string[]> GetCodeArrayAsync();
    }

    public interface IKClientRepository : IRepository<KClient, Guid>
    {
        /// <summary>
        /// Unlike the Y and W client repositories, this one has no lookup by code.
        /// </summary>
        Task<string[]> GetCodeArrayAsync();
    }
}

namespace Zalvotia.Ics.TestRoom.Rules
{
    public interface IWRuleRepository : IRepository<WRule, Guid>
    {
    }

    public interface IKRuleRepository : IRepository<KRule, Guid>
    {
    }
}
