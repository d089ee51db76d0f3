using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Xunit;
using Zalvotia.Ics.Helmet.Areas;

namespace Zalvotia.Ics.Helmet.Tests;

public class HelmetModuleTests : IAsyncLifetime
{
    private IAbpApplicationWithInternalServiceProvider _application;

    private T Get<T>() => _application.ServiceProvider.GetRequiredService<T>();

    private static void SignIn(params string[] permissions) => Thread.CurrentPrincipal =
        new ClaimsPrincipal(new ClaimsIdentity(permissions.Select(p => new Claim("Permission", p)), "Test"));

    public async Task InitializeAsync()
    {
        _application = await AbpApplicationFactory.CreateAsync<HelmetApplicationModule>();
        await _application.InitializeAsync();
    }

    public async Task DisposeAsync() => await _application.ShutdownAsync();

    [Fact]
    public async Task Starts_with_validated_profile_and_answers()
    {
        Assert.Equal(0, await Get<IHelmetAreaAppService>().GetMaxIndexAsynx());
    }
}
