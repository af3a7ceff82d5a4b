/*
 * Integration tests that drive the test room HTTP API end to end through TestRoomHost. Each test
 * builds its own host, and so its own SQLite file that is deleted when the host is disposed. Rows
 * are seeded directly through repositories from Get, then endpoints are called with clients that
 * carry a user header, and the JSON results are asserted. The theories run the same steps against
 * the y, w and k routes by building the route prefix from the kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Xunit;
using Zalvotia.Ics.MessageNumber.Toolbars;
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Clients.Dtos;
using Zalvotia.Ics.TestRoom.Records;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Zalvotia.Ics.TestRoom.Rules.Dtos;

namespace Zalvotia.Ics.TestRoom.Tests;

public class ServiceTests
{
    /// <summary>
    /// Read once, so the seeded times and the expected Day keys in the report test use the same
    /// date.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;

    [Theory]
    [InlineData("y")]
    [InlineData("w")]
    [InlineData("k")]
    public async Task Details_ListGetAndAllOfOneRecordByIndex(string kind)
    {
        using var host = new TestRoomHost();
        var recordId = (await host.Get<IYRecordRepository>().InsertAsync(new YRecord())).Id;
        // A second record, so the all-list call must filter by recordId and not just return every
        // detail.
        var otherId = (await host.Get<IYRecordRepository>().InsertAsync(new YRecord())).Id;
        // Indexes go in out of order (2 before 1), so the all-list assertion also checks sorting;
        // the otherId row with index 0 must be filtered out.
        foreach (var (parent, index) in new[] { (recordId, 2), (otherId, 0), (recordId, 1) })
        {
            // Each InsertAsync returns a different Task type, so the cast on the last arm gives
            // the switch a common type of Task.
            await (kind switch
            {
                "y" => host.Get<IYDetailRepository>().InsertAsync(new YDetail { RecordId = parent, Index = index }),
                "w" => host.Get<IWDetailRepository>().InsertAsync(new WDetail { RecordId = parent, Index = index }),
                _ => (Task)host.Get<IKDetailRepository>().InsertAsync(new KDetail { RecordId = parent, Index = index }),
            });
        }
        var admin = host.Client("admin");

        // All three kinds are read as YDetailDto; only Id and Index are checked.
        var all = await admin.GetFromJsonAsync<List<YDetailDto>>($"api/app/{kind}-detail/all-list?recordId={recordId}");
        // Of recordId's details with indexes 2 and 1, the expected result is ascending order;
        // otherId's index 0 is absent.
        Assert.Equal(new[] { 1, 2 }, all.Select(d => d.Index));
        // The paged list is not filtered by record, so it counts all three details.
        Assert.Equal(3, (await admin.GetFromJsonAsync<PagedResultDto<YDetailDto>>($"api/app/{kind}-detail")).TotalCount);
        // all[0] is the index-1 detail, so fetching it by Id returns Index 1.
        Assert.Equal(1, (await admin.GetFromJsonAsync<YDetailDto>($"api/app/{kind}-detail/{all[0].Id}")).Index);
        // A client with no X-User header must be rejected for the same request.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client().GetAsync($"api/app/{kind}-detail/all-list?recordId={recordId}")).StatusCode);
    }

    [Theory]
    [InlineData("y")]
    [InlineData("w")]
    [InlineData("k")]
    public async Task Clients_CreateGetListUpdateAndDelete(string kind)
    {
        using var host = new TestRoomHost();
        var admin = host.Client("admin");
        var url = $"api/app/{kind}-client";

        // The update keeps Code "S1" and changes only Name, so the list checks below still expect
        // "S1".
        var created = await (await admin.PostAsJsonAsync(url, new CreateUpdateYClientDto { Code = "S1", Name = "Station" })).Content.ReadFromJsonAsync<YClientDto>();
        (await admin.PutAsJsonAsync($"{url}/{created.Id}", new CreateUpdateYClientDto { Code = "S1", Name = "Renamed" })).EnsureSuccessStatusCode();
        Assert.Equal("Renamed", (await admin.GetFromJsonAsync<YClientDto>($"{url}/{created.Id}")).Name);
        Assert.Equal(1, (await admin.GetFromJsonAsync<PagedResultDto<YClientDto>>(url)).TotalCount);
        Assert.Equal("S1", Assert.Single(await admin.GetFromJsonAsync<List<YClientDto>>($"{url}/all-list")).Code);

        (await admin.DeleteAsync($"{url}/{created.Id}")).EnsureSuccessStatusCode();
        // After the delete, the all-list must no longer contain the only client.
        Assert.Empty(await admin.GetFromJsonAsync<List<YClientDto>>($"{url}/all-list"));
    }

    [Fact]
    public async Task Rules_CrudAndWRuleByName()
    {
        using var host = new TestRoomHost();
        var admin = host.Client("admin");

        var w = await (await admin.PostAsJsonAsync("api/app/w-rule", new CreateUpdateWRuleDto { Name = "Leak" })).Content.ReadFromJsonAsync<WRuleDto>();
        var k = await (await admin.PostAsJsonAsync("api/app/k-rule", new CreateUpdateKRuleDto { Name = "Load" })).Content.ReadFromJsonAsync<KRuleDto>();
        Assert.Equal(w.Id, (await admin.GetFromJsonAsync<WRuleDto>("api/app/w-rule/by-name?name=Leak")).Id);
        // By-name needs the whole name: "Lea" matches nothing and gets 204 rather than a partial
        // match.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync("api/app/w-rule/by-name?name=Lea")).StatusCode);

        (await admin.PutAsJsonAsync($"api/app/k-rule/{k.Id}", new CreateUpdateKRuleDto { Name = "Peak load" })).EnsureSuccessStatusCode();
        Assert.Equal("Peak load", (await admin.GetFromJsonAsync<KRuleDto>($"api/app/k-rule/{k.Id}")).Name);
        (await admin.DeleteAsync($"api/app/w-rule/{w.Id}")).EnsureSuccessStatusCode();
        // Only the w rule is deleted; the k rule lives behind another route, so the w list drops
        // to 0.
        Assert.Equal(0, (await admin.GetFromJsonAsync<PagedResultDto<WRuleDto>>("api/app/w-rule")).TotalCount);
    }

    [Fact]
    public async Task CloseTexts_CreateGetListUpdateAndDelete()
    {
        using var host = new TestRoomHost();
        var admin = host.Client("admin");

        // Created with only ProblemReason; the update then adds TreatmentMethod.
        var created = await (await admin.PostAsJsonAsync("api/app/test-room-close", new CreateUpdateTestRoomCloseDto { ProblemReason = "Seal" })).Content.ReadFromJsonAsync<TestRoomCloseDto>();
        (await admin.PutAsJsonAsync($"api/app/test-room-close/{created.Id}", new CreateUpdateTestRoomCloseDto { ProblemReason = "Seal", TreatmentMethod = "Replaced" })).EnsureSuccessStatusCode();
        Assert.Equal("Replaced", (await admin.GetFromJsonAsync<TestRoomCloseDto>($"api/app/test-room-close/{created.Id}")).TreatmentMethod);
        Assert.Equal(1, (await admin.GetFromJsonAsync<PagedResultDto<TestRoomCloseDto>>("api/app/test-room-close")).TotalCount);

        (await admin.DeleteAsync($"api/app/test-room-close/{created.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(0, (await admin.GetFromJsonAsync<PagedResultDto<TestRoomCloseDto>>("api/app/test-room-close")).TotalCount);
    }

    [Fact]
    public async Task Report_TodayCountAndCountsADay()
    {
        using var host = new TestRoomHost();
        // Y at 01:00 and W at 02:00 today, K at 22:00 the day before.
        await host.Get<IYRecordRepository>().InsertAsync(new YRecord { IsQualified = true, TestTime = Today.AddHours(1) });
        await host.Get<IWRecordRepository>().InsertAsync(new WRecord { RecordTime = Today.AddHours(2) });
        await host.Get<IKRecordRepository>().InsertAsync(new KRecord { RecordTime = Today.AddHours(-2) });
        var admin = host.Client("admin");

        var today = await admin.GetFromJsonAsync<TestRoomReportCountDto>("api/app/report/today-count");
        // K counts 0 for today because its time falls before midnight.
        Assert.Equal((1, 1, 0), (today.YRecord, today.WRecord, today.KRecord));
        var days = await admin.GetFromJsonAsync<List<RecordCountReportDto>>("api/app/report/count-report-list");
        var row = Assert.Single(days, d => d.Day == Today);
        // The day list also holds a row for yesterday, which carries the K record.
        var yesterday = Assert.Single(days, d => d.Day == Today.AddDays(-1));
        Assert.Equal((1, 1, 0, 1), (row.YCount, row.WCount, row.KCount, yesterday.KCount));
    }

    [Fact]
    public async Task Badges_CountOpenAlertsOfRegisteredClientsForViewAlertOnly()
    {
        using var host = new TestRoomHost();
        // Clients register the codes whose alerts are counted.
        await host.Get<IYClientRepository>().InsertAsync(new YClient { Code = "Y01" });
        await host.Get<IWClientRepository>().InsertAsync(new WClient { Code = "W01" });
        await host.Get<IKClientRepository>().InsertAsync(new KClient { Code = "K01" });
        var y = host.Get<IYRecordRepository>();
        // Only this row should count for Y: the closed one, the qualified true and null ones, and
        // Y09 (no client) are all excluded.
        await y.InsertAsync(new YRecord { Machine = "Y01", IsQualified = false });
        await y.InsertAsync(new YRecord { Machine = "Y01", IsQualified = false, IsClosed = true });
        await y.InsertAsync(new YRecord { Machine = "Y01", IsQualified = true });
        await y.InsertAsync(new YRecord { Machine = "Y01", IsQualified = null });
        await y.InsertAsync(new YRecord { Machine = "Y09", IsQualified = false });
        await host.Get<IWRecordRepository>().InsertAsync(new WRecord { Machine = "W01", State = WRecordState.Alert });
        await host.Get<IKRecordRepository>().InsertAsync(new KRecord { DeviceNo = "K01", State = KRecordState.报警 });

        var admin = await host.Client("admin").GetFromJsonAsync<List<MessageNumberInfo>>("api/app/message-number");
        // Ordered by Key so the check does not depend on the response order; each kind has exactly
        // one open alert.
        Assert.Equal(new[] { ("KRecord", 1), ("WRecord", 1), ("YRecord", 1) }, admin.Select(i => (i.Key, i.Count)).OrderBy(i => i.Key));
        Assert.Contains(admin, i => i.Key == "YRecord" && i.Name == "Y test records");
        var viewer = await host.Client("viewer").GetFromJsonAsync<List<MessageNumberInfo>>("api/app/message-number");
        // viewer still gets all three entries, but each count is 0.
        Assert.Equal(new[] { 0, 0, 0 }, viewer.Select(i => i.Count));
        // k-inspector is granted only the KRecord permissions in TestRoomHost, so it gets a single
        // entry with the one K alert.
        Assert.Equal(1, Assert.Single(await host.Client("k-inspector").GetFromJsonAsync<List<MessageNumberInfo>>("api/app/message-number")).Count);
    }
}
