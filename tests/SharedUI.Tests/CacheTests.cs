using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using SharedUI.Pages.Admin.Cache;

namespace SharedUI.Tests;

/// <summary>The API with a user who has the role Super but is not an admin.</summary>
public class SuperNotAdminApiFactory : ApiFactory
{
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string?> { ["User:IsAdmin"] = "false" }));
}

/// <summary>The cache page: supers are users with the role Super, admin or not.</summary>
public class CacheTests : ProgramTest, IClassFixture<SuperNotAdminApiFactory>
{
    public CacheTests(SuperNotAdminApiFactory api) : base(api) { }

    [Fact]
    public void CacheServesASuperWhoIsNotAnAdmin()
    {
        AddAuthorization().SetAuthorized("admin").SetRoles("Super").SetPolicies("OnlySupersAllowed");
        var cut = Render<Cache>();
        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll(".card").Count), TimeSpan.FromSeconds(10));
        cut.Find("button.btn-warning").Click();
        cut.WaitForAssertion(() => Assert.Contains("Cache cleared succefully", cut.Find(".alert-info").TextContent), TimeSpan.FromSeconds(10));
    }
}
