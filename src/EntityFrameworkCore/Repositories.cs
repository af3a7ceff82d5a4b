/*
 * EF Core implementations of the repository contracts, each an EfCoreRepository over
 * TestRoomDbContext that receives the context through its constructor. Most add nothing to the
 * base. The detail repositories filter by RecordId and sort by Index. The client repositories
 * query Code directly against the database on every call, holding nothing in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Records;
using Zalvotia.Ics.TestRoom.Rules;

namespace Zalvotia.Ics.TestRoom.EntityFrameworkCore;

public class YRecordRepository : EfCoreRepository<TestRoomDbContext, YRecord, Guid>, IYRecordRepository
{
    public YRecordRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }
}

public class YDetailRepository : EfCoreRepository<TestRoomDbContext, YDetail, Guid>, IYDetailRepository
{
    public YDetailRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// A record with no details gives an empty list, not null; lines with equal Index come back in
    /// whatever order the database returns them.
    /// </summary>
    public Task<List<YDetail>> GetListByParentIdAsync(Guid recordId) =>
        DbSet.Where(x => x.RecordId == recordId).OrderBy(x => x.Index).ToListAsync();
}

public class WRecordRepository : EfCoreRepository<TestRoomDbContext, WRecord, Guid>, IWRecordRepository
{
    public WRecordRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }
}

public class WDetailRepository : EfCoreRepository<TestRoomDbContext, WDetail, Guid>, IWDetailRepository
{
    public WDetailRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Same filter and ordering as the Y version.
    /// </summary>
    public Task<List<WDetail>> GetListByParentIdAsync(Guid recordId) =>
        DbSet.Where(x => x.RecordId == recordId).OrderBy(x => x.Index).ToListAsync();
}

public class KRecordRepository : EfCoreRepository<TestRoomDbContext, KRecord, Guid>, IKRecordRepository
{
    public KRecordRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }
}

public class KDetailRepository : EfCoreRepository<TestRoomDbContext, KDetail, Guid>, IKDetailRepository
{
    public KDetailRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }
}

public class TestRoomCloseRepository : EfCoreRepository<TestRoomDbContext, TestRoomClose, Guid>, ITestRoomCloseRepository
{
    public TestRoomCloseRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }
}

public class YClientRepository : EfCoreRepository<TestRoomDbContext, YClient, Guid>, IYClientRepository
{
    public YClientRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Queries on every call; an unknown code gives null, and if two clients share a code,
    /// whichever row the database returns first wins.
    /// </summary>
    public Task<YClient> GetCacheAsync(string code) => DbSet.FirstOrDefaultAsync(x => x.Code == code);

    /// <summary>
    /// Unordered and not deduplicated; an empty table gives an empty array.
    /// </summary>
    public Task<string[]> GetCodeArrayAsync() => DbSet.Select(x => x.Code).ToArrayAsync();
}

public class WClientRepository : EfCoreRepository<TestRoomDbContext, WClient, Guid>, IWClientRepository
{
    public WClientRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }

    public Task<WClient> GetCacheAsync(string code) => DbSet.FirstOrDefaultAsync(x => x.Code == code);

    public Task<string[]> GetCodeArrayAsync() => DbSet.Select(x => x.Code).ToArrayAsync();
}

public class KClientRepository : EfCoreRepository<TestRoomDbContext, KClient, Guid>, IKClientRepository
{
    public KClientRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// Unordered and not deduplicated, like the Y and W versions.
    /// </summary>
    public Task<string[]> GetCodeArrayAsync() => DbSet.Select(x => x.Code).ToArrayAsync();
}

public class WRuleRepository : EfCoreRepository<TestRoomDbContext, WRule, Guid>, IWRuleRepository
{
    public WRuleRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }
}

public class KRuleRepository : EfCoreRepository<TestRoomDbContext, KRule, Guid>, IKRuleRepository
{
    public KRuleRepository(TestRoomDbContext dbContext) : base(dbContext)
    {
    }
}
