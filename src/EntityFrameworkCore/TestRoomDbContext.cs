/*
 * EF Core context with one table per entity of the module. OnModelCreating configures only the
 * YRecord-to-YDetail relationship; every other entity relies on EF conventions. As a result, W and
 * K details get no foreign key tying them to their records.
 */
using Microsoft.EntityFrameworkCore;
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Records;
using Zalvotia.Ics.TestRoom.Rules;

namespace Zalvotia.Ics.TestRoom.EntityFrameworkCore;

public class TestRoomDbContext : DbContext
{
    public TestRoomDbContext(DbContextOptions<TestRoomDbContext> options) : base(options)
    {
    }

    public DbSet<YRecord> YRecords { get; set; }
    public DbSet<YDetail> YDetails { get; set; }
    public DbSet<WRecord> WRecords { get; set; }
    public DbSet<WDetail> WDetails { get; set; }
    public DbSet<KRecord> KRecords { get; set; }
    public DbSet<KDetail> KDetails { get; set; }
    public DbSet<TestRoomClose> TestRoomCloses { get; set; }
    public DbSet<YClient> YClients { get; set; }
    public DbSet<WClient> WClients { get; set; }
    public DbSet<KClient> KClients { get; set; }
    public DbSet<WRule> WRules { get; set; }
    public DbSet<KRule> KRules { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // WithOne() takes no argument because YDetail has no reference back to its record.
        modelBuilder.Entity<YRecord>().HasMany(x => x.Details).WithOne().HasForeignKey(x => x.RecordId);
    }
}
