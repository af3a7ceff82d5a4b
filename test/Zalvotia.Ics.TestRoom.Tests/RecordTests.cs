/*
 * Drives the TestRoom record APIs end to end over HTTP. Each test builds its own TestRoomHost,
 * seeds clients, records and details straight through the repositories, then calls the api/app/...
 * routes as named users ("admin", "viewer", "k-inspector", none, or an unknown name). It checks
 * the JSON answers, the per-day count reports and the events captured in host.Events. Y, W and K
 * records go through the same flow: a filtered paged list joined with the client name, get by id,
 * close, count report and retransmission. Other tests check what "viewer" may see, the one-month
 * report window, and the 404, 403 and 401 answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Xunit;
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Records;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Zalvotia.Ics.TestRoom.Records.Etos;
using Zalvotia.Ics.TestRoom.TestsDtos;

namespace Zalvotia.Ics.TestRoom.Tests;

public class RecordTests
{
    /// <summary>
    /// Read once, so every seeded time and every query date in a run use the same day.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;

    [Fact]
    public async Task YRecords_ListGetCloseCountReportAndRetransmit()
    {
        using var host = new TestRoomHost();
        // The client row is what supplies the name "Press 1" that the list and get answers show
        // for records whose Machine is Y01.
        await host.Get<IYClientRepository>().InsertAsync(new YClient { Code = "Y01", Name = "Press 1" });
        var alert = await host.Get<IYRecordRepository>().InsertAsync(new YRecord { Machine = "Y01", TestNo = "T-1", IsQualified = false, TestTime = Today.AddHours(1) });
        await host.Get<IYRecordRepository>().InsertAsync(new YRecord { Machine = "Y01", TestNo = "T-2", IsQualified = true, TestTime = Today.AddHours(2) });
        await host.Get<IYDetailRepository>().InsertAsync(new YDetail { RecordId = alert.Id, Index = 1 });
        var admin = host.Client("admin");

        // The list is expected with T-2 (02:00) ahead of T-1 (01:00), so the later record comes
        // first.
        var all = await admin.GetFromJsonAsync<PagedResultDto<YRecordDto>>("api/app/y-record");
        Assert.Equal(new[] { "T-2", "T-1" }, all.Items.Select(r => r.TestNo));
        // Begin and end are both today, yet T-1 at 01:00 passes, so the end date has to cover that
        // whole day; OnlyAlert then drops the qualified T-2.
        var page = await admin.GetFromJsonAsync<PagedResultDto<YRecordDto>>($"api/app/y-record?Machine=Y01&OnlyAlert=true&BeginDate={Today:s}&EndDate={Today:s}");
        var row = Assert.Single(page.Items);
        Assert.Equal(("T-1", "Press 1"), (row.TestNo, row.MachineName));

        // The id travels in the path and the DTO in the JSON body, as the route convention binds a
        // non-simple parameter of a POST action.
        var close = await admin.PostAsJsonAsync($"api/app/y-record/{alert.Id}/close", new CloseYRecordDto { IsClosed = true, CloserName = "Ann" });
        Assert.True((await close.Content.ReadFromJsonAsync<YRecordDto>()).IsClosed);
        var got = await admin.GetFromJsonAsync<YRecordDto>($"api/app/y-record/{alert.Id}");
        Assert.Equal(("Ann", "Press 1"), (got.CloserName, got.MachineName));

        var report = await admin.GetFromJsonAsync<List<YRecordCountReportDto>>("api/app/y-record/count-report-list");
        var today = Assert.Single(report, d => d.Day == Today);
        // Today holds T-2 (qualified) and T-1 (unqualified), which gives 1, 1 and a total of 2.
        Assert.Equal((1, 1, 2), (today.QualifiedCount, today.UnQualifiedCount, today.Count));

        (await admin.PostAsync($"api/app/y-record/{alert.Id}/retransmission", null)).EnsureSuccessStatusCode();
        // Exactly one event is captured, and it is the whole YRecord with its details loaded, so
        // it carries the one detail seeded above.
        var published = Assert.IsType<YRecord>(Assert.Single(host.Events));
        Assert.Equal(1, Assert.Single(published.Details).Index);
    }

    [Fact]
    public async Task WRecords_ListGetCloseCountReportAndRetransmit()
    {
        using var host = new TestRoomHost();
        await host.Get<IWClientRepository>().InsertAsync(new WClient { Code = "W01", Name = "Bench 1" });
        var records = host.Get<IWRecordRepository>();
        var record = await records.InsertAsync(new WRecord { Code = "C1", GroupNo = "G-17", Machine = "W01", RecordTime = Today.AddHours(9) });
        await records.InsertAsync(new WRecord { Code = "C2", GroupNo = "G-17", Machine = "W02", RecordTime = Today.AddHours(9) });
        // C3 is in another group and is the alert. C2 is on W02, which has no client row.
        await records.InsertAsync(new WRecord { Code = "C3", GroupNo = "G-20", Machine = "W01", State = WRecordState.Alert, RecordTime = Today.AddHours(8) });
        // Details are inserted with Index 2 before Index 1, so the published Keys ("a", "b") show
        // they come out ordered by Index, not by insertion.
        await host.Get<IWDetailRepository>().InsertAsync(new WDetail { RecordId = record.Id, Index = 2, Key = "b" });
        await host.Get<IWDetailRepository>().InsertAsync(new WDetail { RecordId = record.Id, Index = 1, Key = "a" });
        var admin = host.Client("admin");

        // GroupNo=17 must match G-17, so the group filter is not an exact match. Machine=W01 then
        // drops C2, and C3 is in group G-20, which leaves only C1.
        var page = await admin.GetFromJsonAsync<PagedResultDto<WRecordDto>>($"api/app/w-record?GroupNo=17&Machine=W01&StartTime={Today:s}");
        var row = Assert.Single(page.Items);
        Assert.Equal(("C1", "Bench 1"), (row.Code, row.ClientName));

        var close = await admin.PostAsJsonAsync($"api/app/w-record/{record.Id}/close", new CloseWRecordDto { IsClosed = true, CloserName = "Bo" });
        Assert.True((await close.Content.ReadFromJsonAsync<WRecordDto>()).IsClosed);
        var got = await admin.GetFromJsonAsync<WRecordDto>($"api/app/w-record/{record.Id}");
        Assert.Equal(("Bo", "Bench 1"), (got.CloserName, got.ClientName));

        // This is read into the Y report type, of which only Day, QualifiedCount and
        // UnQualifiedCount are checked.
        var report = await admin.GetFromJsonAsync<List<YRecordCountReportDto>>("api/app/w-record/count-report-list");
        var today = Assert.Single(report, d => d.Day == Today);
        // C1 (default state) gives the 1 qualified and C3 (Alert) the 1 unqualified. C2 is not
        // counted, because W02 has no client row.
        Assert.Equal((1, 1), (today.QualifiedCount, today.UnQualifiedCount));

        (await admin.PostAsync($"api/app/w-record/{record.Id}/retransmission", null)).EnsureSuccessStatusCode();
        // C1 keeps its default state and yields IsSucceed true; the next test shows an Alert
        // record giving false.
        var published = Assert.IsType<WCheckResultEEtoDto>(Assert.Single(host.Events));
        Assert.Equal(("C1", true), (published.Code, published.IsSucceed));
        Assert.Equal(new[] { "a", "b" }, published.Keys);
    }

    [Fact]
    public async Task KRecords_ListGetCloseCountReportAndRetransmit()
    {
        using var host = new TestRoomHost();
        await host.Get<IKClientRepository>().InsertAsync(new KClient { Code = "K01", Name = "Rig 1" });
        var records = host.Get<IKRecordRepository>();
        var alert = await records.InsertAsync(new KRecord { DeviceNo = "K01", TestNo = "T-100", State = KRecordState.报警, RecordTime = Today.AddHours(3) });
        // T-200 is dated yesterday, so only the report below sees it, not today's list.
        await records.InsertAsync(new KRecord { DeviceNo = "K01", TestNo = "T-200", State = KRecordState.合格, RecordTime = Today.AddDays(-1) });
        await host.Get<IKDetailRepository>().InsertAsync(new KDetail { RecordId = alert.Id, Index = 1 });
        var admin = host.Client("admin");

        // Only T-100 can pass, since T-200 lies outside the today-to-today range.
        var page = await admin.GetFromJsonAsync<PagedResultDto<KRecordDto>>($"api/app/k-record?DeviceNo=K01&TestNo=100&State=1&BeginDate={Today:s}&EndDate={Today:s}");
        var row = Assert.Single(page.Items);
        Assert.Equal(("T-100", "Rig 1"), (row.TestNo, row.ClientName));

        var close = await admin.PostAsJsonAsync($"api/app/k-record/{alert.Id}/close", new CloseKRecordDto { IsClosed = true, CloserName = "Cy" });
        Assert.True((await close.Content.ReadFromJsonAsync<KRecordDto>()).IsClosed);
        Assert.Equal("Cy", (await admin.GetFromJsonAsync<KRecordDto>($"api/app/k-record/{alert.Id}")).CloserName);

        var report = await admin.GetFromJsonAsync<List<KRecordCountReportDto>>("api/app/k-record/count-report-list");
        var today = Assert.Single(report, d => d.Day == Today);
        var yesterday = Assert.Single(report, d => d.Day == Today.AddDays(-1));
        // Today has one 报警 record counted as unqualified and no qualified one; yesterday has the
        // 合格 T-200 counted as qualified.
        Assert.Equal((0, 1, 1, 0), (today.QualifiedCount, today.UnQualifiedCount, yesterday.QualifiedCount, yesterday.UnQualifiedCount));
        // k-inspector sees the same unqualified count for today as admin, so that user's report
        // includes K alert records.
        var inspectorReport = await host.Client("k-inspector").GetFromJsonAsync<List<KRecordCountReportDto>>("api/app/k-record/count-report-list");
        Assert.Equal(1, Assert.Single(inspectorReport, d => d.Day == Today).UnQualifiedCount);

        (await admin.PostAsync($"api/app/k-record/{alert.Id}/retransmission", null)).EnsureSuccessStatusCode();
        // K retransmission publishes a single KTestDataEto that holds the record and its detail
        // list.
        var published = Assert.IsType<KTestDataEto>(Assert.Single(host.Events));
        Assert.Equal("T-100", published.RecordEto.TestNo);
        Assert.Equal(1, Assert.Single(published.DetailEtoList).Index);
    }

    [Fact]
    public async Task WRetransmissionOfAnAlertIsNotSucceeded()
    {
        using var host = new TestRoomHost();
        // No client row and no time are needed here; only the Alert state matters for IsSucceed.
        var record = await host.Get<IWRecordRepository>().InsertAsync(new WRecord { Code = "C9", State = WRecordState.Alert });

        (await host.Client("admin").PostAsync($"api/app/w-record/{record.Id}/retransmission", null)).EnsureSuccessStatusCode();

        var published = Assert.IsType<WCheckResultEEtoDto>(Assert.Single(host.Events));
        Assert.Equal(("C9", false), (published.Code, published.IsSucceed));
    }

    [Fact]
    public async Task AlertRecordsAreHiddenWithoutViewAlert()
    {
        using var host = new TestRoomHost();
        foreach (var isQualified in new bool?[] { true, false, null })
        {
            await host.Get<IYRecordRepository>().InsertAsync(new YRecord { IsQualified = isQualified, TestTime = Today });
        }
        await host.Get<IWRecordRepository>().InsertAsync(new WRecord { State = WRecordState.Qualified, RecordTime = Today });
        await host.Get<IWRecordRepository>().InsertAsync(new WRecord { State = WRecordState.Alert, RecordTime = Today });
        await host.Get<IKRecordRepository>().InsertAsync(new KRecord { State = KRecordState.合格, RecordTime = Today });
        await host.Get<IKRecordRepository>().InsertAsync(new KRecord { State = KRecordState.报警, RecordTime = Today });
        var viewer = host.Client("viewer");

        // Of the three Y records, viewer sees only the one with IsQualified true, so both false
        // and null count as alerts to be hidden.
        Assert.Equal(1, (await viewer.GetFromJsonAsync<PagedResultDto<YRecordDto>>("api/app/y-record")).TotalCount);
        Assert.Empty((await viewer.GetFromJsonAsync<PagedResultDto<YRecordDto>>("api/app/y-record?OnlyAlert=true")).Items);
        Assert.Equal(WRecordState.Qualified, Assert.Single((await viewer.GetFromJsonAsync<PagedResultDto<WRecordDto>>("api/app/w-record")).Items).State);
        Assert.Equal(KRecordState.合格, Assert.Single((await viewer.GetFromJsonAsync<PagedResultDto<KRecordDto>>("api/app/k-record")).Items).State);
        // For viewer, the combined report counts only the non-alert record of each kind, even
        // though these records name no registered machine.
        var today = Assert.Single(await viewer.GetFromJsonAsync<List<RecordCountReportDto>>("api/app/report/count-report-list"), d => d.Day == Today);
        Assert.Equal((1, 1, 1), (today.YCount, today.WCount, today.KCount));
        // k-inspector's combined report includes the K alert, so today's KCount is 2.
        var inspectorToday = Assert.Single(await host.Client("k-inspector").GetFromJsonAsync<List<RecordCountReportDto>>("api/app/report/count-report-list"), d => d.Day == Today);
        Assert.Equal(2, inspectorToday.KCount);
    }

    [Fact]
    public async Task CountReportsRunFromAMonthBackAndCountRegisteredMachinesOnly()
    {
        using var host = new TestRoomHost();
        await host.Get<IYClientRepository>().InsertAsync(new YClient { Code = "Y01" });
        var records = host.Get<IYRecordRepository>();
        await records.InsertAsync(new YRecord { Machine = "Y01", IsQualified = true, TestTime = Today.AddMonths(-1) });
        await records.InsertAsync(new YRecord { Machine = "Y01", IsQualified = true, TestTime = Today.AddMonths(-1).AddSeconds(-1) });
        await records.InsertAsync(new YRecord { Machine = "Y01", IsQualified = true, TestTime = Today.AddDays(1).AddHours(23) });
        await records.InsertAsync(new YRecord { Machine = "Y09", IsQualified = true, TestTime = Today });
        var admin = host.Client("admin");

        var y = await admin.GetFromJsonAsync<List<YRecordCountReportDto>>("api/app/y-record/count-report-list");
        // The window starts exactly one month back: the record at that midnight counts, and the
        // one a second earlier does not.
        Assert.Equal((Today.AddMonths(-1), 1), (y[0].Day, y[0].Count));
        // The last day is today, with 0, because Y09 has no client row. The record tomorrow at
        // 23:00 falls past the window.
        Assert.Equal((Today, 0), (y[^1].Day, y[^1].Count));
        Assert.Equal(1, y.Sum(d => d.Count));

        var all = await admin.GetFromJsonAsync<List<RecordCountReportDto>>("api/app/report/count-report-list");
        Assert.Equal((Today.AddMonths(-1), Today), (all[0].Day, all[^1].Day));
        // The combined report also counts the unregistered Y09, which gives 2 where the per-kind
        // report gave 1.
        Assert.Equal(2, all.Sum(d => d.YCount));
    }

    [Fact]
    public async Task UnknownIdIs404MissingPermission403AndNobodySignedIn401()
    {
        using var host = new TestRoomHost();
        var admin = host.Client("admin");
        var viewer = host.Client("viewer");
        var close = $"api/app/y-record/{Guid.NewGuid()}/close";

        // An id that was never inserted must come back 404, the status the exception filter gives
        // EntityNotFoundException.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"api/app/y-record/{Guid.NewGuid()}")).StatusCode);
        // viewer is signed in but lacks the permission for these writes, so the answer is 403, not
        // 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.PostAsJsonAsync("api/app/y-client", new { code = "X" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.PostAsJsonAsync(close, new CloseYRecordDto())).StatusCode);
        foreach (var kind in new[] { "w", "k" })
        {
            // Getting 403 rather than 404 for random ids shows that the permission is checked
            // before any record lookup.
            Assert.Equal(HttpStatusCode.Forbidden, (await viewer.PostAsJsonAsync($"api/app/{kind}-record/{Guid.NewGuid()}/close", new CloseWRecordDto())).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await viewer.PostAsync($"api/app/{kind}-record/{Guid.NewGuid()}/retransmission", null)).StatusCode);
        }
        // Client() with no user name is not signed in, so the authorization failure becomes 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client().GetAsync("api/app/y-record")).StatusCode);
        // An unknown user name signs nobody in, so this gives 401 where viewer got 403 on the same
        // route.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client("mallory").PostAsJsonAsync(close, new CloseYRecordDto())).StatusCode);
    }
}
