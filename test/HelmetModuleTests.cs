/*
 * Each test gets a fresh application through IAsyncLifetime, so the in-memory database and cache
 * start empty and no test sees another's data. Tests grant permissions with SignIn, switch tenants
 * with ICurrentTenant.Change, and write device data straight into repositories or the cache, then
 * check the app services' results and refusals.
 */
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Authorization;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Xunit;
using Zalvotia.Ics.Helmet.Areas;
using Zalvotia.Ics.Helmet.Clients;
using Zalvotia.Ics.Helmet.Clients.Ctos;
using Zalvotia.Ics.Helmet.Enums;
using Zalvotia.Ics.Helmet.Records;

namespace Zalvotia.Ics.Helmet.Tests;

public class HelmetModuleTests : IAsyncLifetime
{
    private static readonly DateTime Day = new(2026, 12, 1);
    private IAbpApplicationWithInternalServiceProvider _application;

    private T Get<T>() => _application.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Called with no policies it leaves a principal with no claims, so every named policy is
    /// refused; each policy given grants itself plus its .Create, .Update and .Delete forms.
    /// </summary>
    private static void SignIn(params string[] policies) => Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(
        policies.SelectMany(p => new[] { p, p + ".Create", p + ".Update", p + ".Delete" }).Select(p => new Claim("Permission", p)), "Test"));

    public async Task InitializeAsync()
    {
        _application = await AbpApplicationFactory.CreateAsync<HelmetApplicationModule>();
        await _application.InitializeAsync();
    }

    public async Task DisposeAsync() => await _application.ShutdownAsync();

    [Fact]
    public async Task Starts_with_validated_profile_and_answers()
    {
        // Passing also shows startup succeeded, since initialization builds the AutoMapper
        // configuration and asserts it when validation is asked for.
        Assert.Equal(0, await Get<IHelmetAreaAppService>().GetMaxIndexAsynx());
    }

    [Fact]
    public async Task Areas_round_trip_and_refuse_a_missing_permission()
    {
        var areas = Get<IHelmetAreaAppService>();
        SignIn();
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => areas.GetListAsync(new()));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => areas.GetAllListAsync());
        SignIn("Ics.Helmet.HelmetArea");
        var area = await areas.CreateAsync(new() { Index = 1 });
        await areas.UpdateAsync(area.Id, new() { Index = 5 });
        Assert.Equal(5, (await areas.GetAsync(area.Id)).Index);
        // TotalCount is counted before paging, so it is 1 whatever the page size.
        Assert.Equal(1, (await areas.GetListAsync(new())).TotalCount);
        await areas.DeleteAsync(area.Id);
        Assert.Empty((await areas.GetListAsync(new())).Items);
    }

    [Fact]
    public async Task Areas_give_the_highest_index_and_all_areas()
    {
        var areas = Get<IHelmetAreaAppService>();
        SignIn("Ics.Helmet.HelmetArea");
        await areas.CreateAsync(new() { Index = 7 });
        await areas.CreateAsync(new() { Index = 3 });
        // 7 comes from the first insert, so the result is the maximum, not the last area stored.
        Assert.Equal(7, await areas.GetMaxIndexAsynx());
        Assert.Equal(2, (await areas.GetAllListAsync()).Items.Count);
    }

    [Fact]
    public async Task Clients_are_checked_and_listed_by_kind()
    {
        var clients = Get<IHelmetClientAppService>();
        SignIn("Ics.Helmet.HelmetClient", "Ics.Forklift.HelmetClient");
        var forklift = await clients.CreateAsync(new() { Code = "F1", ClientType = HelmetClientType.Forklift });
        var helmet = await clients.CreateAsync(new() { Code = "H1" });
        // The request's ClientType defaults to Helmet, so F1 is not listed although it exists.
        Assert.Equal("H1", Assert.Single((await clients.GetListAsync(new())).Items).Code);

        SignIn("Ics.Helmet.HelmetClient");
        // Without the forklift permission, every operation on a forklift is refused, including by
        // id, so the check also applies to stored clients.
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => clients.GetListAsync(new() { ClientType = HelmetClientType.Forklift }));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => clients.CreateAsync(new() { Code = "F2", ClientType = HelmetClientType.Forklift }));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => clients.GetAsync(forklift.Id));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => clients.UpdateAsync(forklift.Id, new() { Code = "F1" }));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => clients.DeleteAsync(forklift.Id));
        // An unknown id surfaces the repository's not-found error rather than a permission error.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => clients.GetAsync(Guid.NewGuid()));
        await clients.UpdateAsync(helmet.Id, new() { Code = "H2" });
        await clients.DeleteAsync(helmet.Id);
        Assert.Empty((await clients.GetListAsync(new())).Items);
    }

    [Fact]
    public async Task Clients_are_listed_with_their_cached_last_record()
    {
        var clients = Get<IHelmetClientAppService>();
        SignIn("Ics.Helmet.HelmetClient");
        var cached = await clients.CreateAsync(new() { Code = "H1" });
        var uncached = await clients.CreateAsync(new() { Code = "H2" });
        await Get<IDistributedCache<HelmetClientLastRecordCto, Guid>>().SetAsync(cached.Id, new() { Record = new() { DeviceNo = "H1" } });
        var listed = (await clients.GetAllListAsync()).Items;
        Assert.Equal("H1", listed.Single(x => x.Id == cached.Id).LastRecord.DeviceNo);
        // No cache entry under H2's id, so its LastRecord stays null.
        Assert.Null(listed.Single(x => x.Id == uncached.Id).LastRecord);
    }

    [Fact]
    public async Task Device_numbers_stay_unique_across_tenants()
    {
        var clients = Get<IHelmetClientAppService>();
        var tenant = Get<ICurrentTenant>();
        var cache = Get<IDistributedCache<HelmetClientCto, string>>();
        var tenantId = Guid.NewGuid();
        SignIn("Ics.Helmet.HelmetClient");
        Guid otherId;
        using (tenant.Change(tenantId))
            otherId = (await clients.CreateAsync(new() { Code = "H1" })).Id;
        var mine = await clients.CreateAsync(new() { Code = "H2" });
        await Assert.ThrowsAsync<UserFriendlyException>(() => clients.CreateAsync(new() { Code = "H1" }));
        await Assert.ThrowsAsync<UserFriendlyException>(() => clients.UpdateAsync(mine.Id, new() { Code = "H1" }));
        // The refused update left the stored code unchanged.
        Assert.Equal("H2", (await clients.GetAsync(mine.Id)).Code);

        await cache.SetAsync("H1", new());
        using (tenant.Change(tenantId))
            await clients.UpdateAsync(otherId, new() { Code = "H1" });
        // Cache keys carry the current tenant, so this passes only if the update removes the entry
        // under the host (null) tenant's key although it runs in another tenant.
        Assert.Null(await cache.GetAsync("H1"));
    }

    [Fact]
    public async Task Settings_round_trip_and_list_all()
    {
        var settings = Get<IHelmetClientSettingAppService>();
        SignIn();
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => settings.GetAllListAsync());
        SignIn("Ics.Helmet.HelmetClientSetting");
        var setting = await settings.CreateAsync(new());
        await settings.CreateAsync(new());
        // An empty update DTO leaves the setting as it was; the read below only confirms it still
        // exists.
        await settings.UpdateAsync(setting.Id, new());
        Assert.Equal(setting.Id, (await settings.GetAsync(setting.Id)).Id);
        await settings.DeleteAsync(setting.Id);
        // Two created and one deleted leaves exactly one.
        Assert.Single((await settings.GetAllListAsync()).Items);
    }

    [Fact]
    public async Task Online_days_are_filtered_and_ordered()
    {
        var repository = Get<IHelmetClientOnlineDayRepository>();
        var clientId = Guid.NewGuid();
        await repository.InsertAsync(new() { ClientId = clientId, Day = Day.AddDays(1) });
        // Inserted after the later day, so the ascending order below comes from the service, not
        // insert order.
        await repository.InsertAsync(new() { ClientId = clientId, Day = Day });
        await repository.InsertAsync(new() { ClientId = Guid.NewGuid(), Day = Day });
        var days = Get<IHelmetClientOnlineDayAppService>();
        Assert.Equal([Day, Day.AddDays(1)], (await days.GetAllListAsync(clientId)).Items.Select(x => x.Day));
        Assert.Equal(2, (await days.GetListAsync(new() { ClientId = clientId })).TotalCount);
        // The Day filter matches both clients' rows for that day.
        Assert.Equal(2, (await days.GetListAsync(new() { Day = Day })).TotalCount);
    }

    [Fact]
    public async Task Records_page_and_give_the_track_of_whole_days()
    {
        var tenantId = Guid.NewGuid();
        // The tenant stays switched until the method ends, so the client and the service reads
        // belong to tenantId.
        using var _ = Get<ICurrentTenant>().Change(tenantId);
        SignIn("Ics.Helmet.HelmetClient", "Ics.Helmet.HelmetRecord");
        var client = await Get<IHelmetClientAppService>().CreateAsync(new() { Code = "H1" });
        var repository = Get<IHelmetRecordRepository>();
        // Traced with StartTime Day and EndTime Day+1: hours 24 and 47.9 are kept, 48 falls past
        // the end of Day+1, -0.1 is before Day, Lng 100 and Lat 0 are left out; 47.9 was inserted
        // first but comes out last.
        foreach (var (hours, lng, lat) in new (double, double, double)[] { (47.9, 120, 30), (24, 120, 30), (48, 120, 30), (-0.1, 120, 30), (1, 100, 30), (2, 120, 0) })
            await repository.InsertAsync(new() { TenantId = tenantId, DeviceNo = "H1", RecordTime = Day.AddHours(hours), Lng = lng, Lat = lat });
        // No TenantId, so the repository's tenant filter hides this reading from the current
        // tenant.
        await repository.InsertAsync(new() { DeviceNo = "H1", RecordTime = Day.AddHours(3), Lng = 120, Lat = 30 });

        var records = Get<IHelmetRecordAppService>();
        var track = await records.GetAllListAsync(new() { ClientId = client.Id, StartTime = Day, EndTime = Day.AddDays(1) });
        Assert.Equal([Day.AddHours(24), Day.AddHours(47.9)], track.Items.Select(x => x.RecordTime));
        var page = await records.GetListAsync(new() { SkipCount = 4, MaxResultCount = 4 });
        // Six readings belong to the tenant; skipping 4 with a page of 4 leaves 2.
        Assert.Equal((6, 2), (page.TotalCount, page.Items.Count));
    }
}
