using System.Net;

namespace Tests;

public class AccountTests
{
    [Fact]
    public void Anonymous_home_redirects_to_login_and_super_admin_logs_in()
    {
        var anonymous = new Site().Get("/Home/Index");
        Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
        Assert.StartsWith("/Account/Login", anonymous.Headers.Location!.OriginalString);

        var home = Site.Admin().Page("/Home/Index");
        Assert.Contains("Zalogowano: superAdmin superAdmin", home);
    }

    [Fact]
    public void Wrong_password_returns_to_login_with_error()
    {
        var site = new Site();
        var response = site.Post("/Account/Login", "/Account/Login", ("Login", Site.AdminLogin), ("Password", "wrong"));
        Assert.Contains("result=False", response.Headers.Location!.OriginalString, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("Niepoprawny login lub hasło", site.Follow(response));
    }
}
