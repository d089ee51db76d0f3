// The host's part: starts the module, signs in a user with every permission, plays the device gateway, runs each job once.
using System.Security.Claims;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Caching;
using Zalvotia.Ics.Helmet;
using Zalvotia.Ics.Helmet.Areas;
using Zalvotia.Ics.Helmet.Clients;
using Zalvotia.Ics.Helmet.Clients.Ctos;
using Zalvotia.Ics.Helmet.Enums;
using Zalvotia.Ics.Helmet.Records;

// Builds and initializes the module, signs in a principal, then calls each app service in turn:
// areas, clients, settings, online days and records. Readings, online days and the last-record
// cache entry are written straight into repositories and the cache, bypassing any permission
// check. All of this shares one in-memory database and the host (null) tenant.
using var application = await AbpApplicationFactory.CreateAsync<HelmetApplicationModule>();
await application.InitializeAsync();
T Get<T>() => application.ServiceProvider.GetRequiredService<T>();
void Print(string heading, object value) => Console.WriteLine($"== {heading}\n{JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true })}");

string[] policies = ["Ics.Helmet.HelmetArea", "Ics.Helmet.HelmetClient", "Ics.Forklift.HelmetClient", "Ics.Helmet.HelmetClientSetting"];
// Each policy becomes four claims, such as Ics.Helmet.HelmetArea plus its .Create, .Update and
// .Delete forms, while the record policy is granted bare, enough for its read-only service; this
// must run before any service call because the permission check reads Thread.CurrentPrincipal.
Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(policies.SelectMany(p => new[] { p, p + ".Create", p + ".Update", p + ".Delete" })
    .Append("Ics.Helmet.HelmetRecord").Select(p => new Claim("Permission", p)), "Example"));

var areas = Get<IHelmetAreaAppService>();
var area = await areas.CreateAsync(new() { Index = 1 });
await areas.CreateAsync(new() { Index = 2 });
// Moves the first area from index 1 to 3, leaving indexes 3 and 2.
await areas.UpdateAsync(area.Id, new() { Index = 3 });
Print("Areas", await areas.GetListAsync(new()));
Print("Highest area index", await areas.GetMaxIndexAsynx());
await areas.DeleteAsync(area.Id);
Print("All areas after one is deleted", await areas.GetAllListAsync());

var clients = Get<IHelmetClientAppService>();
var helmet = await clients.CreateAsync(new() { Code = "H-001" });
await clients.CreateAsync(new() { Code = "F-001", ClientType = HelmetClientType.Forklift });

// The device gateway: readings over two days (one with Lng <= 100), two online days, the last reading cached.
var day = new DateTime(2026, 12, 1);
var records = Get<IHelmetRecordRepository>();
// Hours from the first midnight: 8 and 9 fall on the first day, 32 on the second.
foreach (var (hours, lng) in new[] { (8, 120.15), (9, 99.5), (32, 120.16) })
    await records.InsertAsync(new() { DeviceNo = "H-001", RecordTime = day.AddHours(hours), Lng = lng, Lat = 30.28 });
foreach (var online in new[] { day.AddDays(1), day })
    await Get<IHelmetClientOnlineDayRepository>().InsertAsync(new() { ClientId = helmet.Id, Day = online });
var recordService = Get<IHelmetRecordAppService>();
// Descending sort with one result picks the newest reading, the one at hour 32.
var last = (await recordService.GetListAsync(new() { Sorting = "RecordTime desc", MaxResultCount = 1 })).Items[0];
// Keyed by client id under the current tenant; client listings show this entry as LastRecord.
await Get<IDistributedCache<HelmetClientLastRecordCto, Guid>>().SetAsync(helmet.Id, new() { Record = last });

Print("Helmet clients with their last record", await clients.GetListAsync(new()));
Print("All forklift clients", await clients.GetAllListAsync(HelmetClientType.Forklift));
try
{
    await clients.CreateAsync(new() { Code = "H-001" });
}
catch (UserFriendlyException e)
{
    // The second create fails because the service refuses a Code already in use.
    Console.WriteLine($"== A second client with device number H-001 is refused\n{e.Message}");
}

var settings = Get<IHelmetClientSettingAppService>();
await settings.CreateAsync(new());
await settings.CreateAsync(new());
Print("Client settings", await settings.GetAllListAsync());

var onlineDays = Get<IHelmetClientOnlineDayAppService>();
Print("Online days of the helmet", await onlineDays.GetAllListAsync(helmet.Id));
Print("Online days on 1 December", await onlineDays.GetListAsync(new() { Day = day }));
// Going by the tests, EndTime names the last whole day included, and the 9 o'clock reading with
// Lng 99.5 is left out, leaving hours 8 and 32.
Print("Track of the helmet over both days", await recordService.GetAllListAsync(new() { ClientId = helmet.Id, StartTime = day, EndTime = day.AddDays(1) }));
