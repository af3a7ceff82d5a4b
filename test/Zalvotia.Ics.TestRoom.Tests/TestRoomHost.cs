using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EventBus.Distributed;

namespace Zalvotia.Ics.TestRoom.Tests;

/// <summary>
/// The real Program and modules in a test host with a SQLite file of its own; the event bus is
/// swapped for one that records what is published.
/// </summary>
public sealed class TestRoomHost : WebApplicationFactory<Program>, IDistributedEventBus
{
    private readonly string _folder = Directory.CreateTempSubdirectory("testroom-").FullName;
    private IServiceScope _scope;

    public List<object> Events { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(_folder, "TestRoom.db")};Pooling=False");
        builder.UseSetting("Users:k-inspector", "TestRoom.KRecord,TestRoom.KRecord.ViewAlert");
        builder.ConfigureTestServices(services => services.AddSingleton<IDistributedEventBus>(this));
    }

    Task IDistributedEventBus.PublishAsync<TEvent>(TEvent eventData)
    {
        Events.Add(eventData);
        return Task.CompletedTask;
    }

    /// <summary>A service of the module, e.g. a repository to put rows in.</summary>
    public T Get<T>() => (_scope ??= Services.CreateScope()).ServiceProvider.GetRequiredService<T>();

    /// <summary>A client signed in as the user (of configuration Users), or nobody.</summary>
    public HttpClient Client(string user = null)
    {
        var client = CreateClient();
        if (user != null)
        {
            client.DefaultRequestHeaders.Add("X-User", user);
        }
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        _scope?.Dispose();
        _scope = null;
        base.Dispose(disposing);
        if (Directory.Exists(_folder))
        {
            Directory.Delete(_folder, true);
        }
    }
}
