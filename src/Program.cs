/*
 * Hosts the module as a web app: the ABP modules register their services, the pipeline
 * authenticates, authorizes and maps controllers, and the ABP modules are initialized before the
 * server starts.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Zalvotia.Ics.TestRoom;

var builder = WebApplication.CreateBuilder(args);
await builder.Services.AddApplicationAsync<TestRoomHttpApiHostModule>();
var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
await app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.Services);
await app.RunAsync();

public partial class Program;
