/*
 * Exercises the running site's account flows end to end over HTTP: redirecting anonymous visitors,
 * refused logins, logout, registration, and forgotten and changed passwords. Each test builds its
 * own users and groups through Fixtures with unique logins. It checks redirects by their Location
 * header and by the text of the page they lead to, and it reads the SMTP server's log under the
 * site root to see the mail the site sent.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Tests;

public class AccountTests
{
    [Fact]
    public void Anonymous_home_redirects_to_login_and_super_admin_logs_in()
    {
        // An anonymous request gets a redirect whose Location starts at the login page.
        Assert.StartsWith("/Account/Login", new Site().Get("/Home/Index").Headers.Location!.OriginalString);

        var home = Site.Admin().Page("/Home/Index");
        Assert.Contains("Zalogowano: superAdmin superAdmin", home);

        // the first start created the account and mailed its data to mailTo
        var log = File.ReadAllText(Path.Combine(Site.Root, ".run/smtp.log"));
        Assert.Contains("Subject: Admin information", log);
        Assert.Contains("To: admin@lanrevan.local", log);
    }

    [Fact]
    public void Wrong_password_or_archived_user_returns_to_login_with_error()
    {
        var admin = Site.Admin();
        var student = Fixtures.Student(admin, Fixtures.Group(admin).Name);
        Fixtures.Scalar("UPDATE Users SET IsArchived = 1 WHERE Id = @i", ("@i", student.Id));
        // Two refusals: the admin with a wrong password, and an archived student with the right
        // one, which for fixture students equals the login.
        foreach (var (login, password) in new[] { (Site.AdminLogin, "wrong"), (student.Login, student.Login) })
        {
            var site = new Site();
            var response = site.Post("/Account/Login", "/Account/Login", ("Login", login), ("Password", password));
            AssertRefused(response);
            Assert.Contains("Niepoprawny login lub hasło", site.Follow(response));
        }
    }

    [Fact]
    public void Log_out_ends_the_session()
    {
        var site = Site.Admin();
        // Opening a page that needs a login proves the session works before logout.
        site.Page("/Account/ChangePassword");
        Assert.StartsWith("/Account/Login", site.Get("/Account/LogOut").Headers.Location!.OriginalString);
        Assert.StartsWith("/Account/Login", site.Get("/Account/ChangePassword").Headers.Location!.OriginalString);
    }

    [Fact]
    public void Register_student_joins_group_and_opens_letter_list()
    {
        var admin = Site.Admin();
        var group = Fixtures.Group(admin);
        var login = Site.Unique("rejestr");
        var response = Fixtures.Register(admin, "Student", group.Name, login, "Zawada");
        // The list opens at the first letter of the last name given, Z here.
        Assert.Equal("/Student/GetUserByLastNameLetter?letter=Z", response.Headers.Location!.OriginalString);
        var id = Fixtures.Id("SELECT Id FROM Users WHERE Login = @l", ("@l", login));
        Assert.Contains("userId=" + id, admin.Follow(response));
        Assert.Equal(group.Id, Fixtures.Id("SELECT Group_Id FROM Users WHERE Id = @i", ("@i", id)));

        // the password is stored salted, not as its MD5; one stored before as MD5 still logs in
        var md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(login)));
        Assert.NotEqual(md5, Fixtures.Scalar("SELECT Password FROM Users WHERE Id = @i", ("@i", id)));
        // Overwriting the stored value with that digest sends the next login through the MD5
        // branch.
        Fixtures.Scalar("UPDATE Users SET Password = @p WHERE Id = @i", ("@p", md5), ("@i", id));
        Site.As(login, login);
    }

    [Fact]
    public void Register_refuses_taken_login_or_email()
    {
        var admin = Site.Admin();
        var login = Site.Unique("zajety");
        Fixtures.Register(admin, "Student", "", login);
        // First a taken login with a new email, then a new login with an email built from the
        // taken login.
        foreach (var (l, email) in new[] { (login, Site.Unique("inny") + "@lanrevan.local"), (Site.Unique("inny"), login + "@lanrevan.local") })
        {
            var response = Fixtures.Register(admin, "Student", "", l, email: email);
            AssertRefused(response);
            Assert.Contains("Nie udało się zarejestrować", admin.Follow(response));
        }
        // The pattern matches the first user's login and its email alike, and both sit on one row,
        // so a count of 1 means neither retry was stored.
        Assert.Equal(1L, Fixtures.Scalar("SELECT COUNT(*) FROM Users WHERE Login LIKE @l OR Email LIKE @l", ("@l", login + "%")));
    }

    [Fact]
    public void Forgotten_password_mails_a_one_time_link()
    {
        var admin = Site.Admin();
        var student = Fixtures.Student(admin, Fixtures.Group(admin).Name);
        var site = new Site();
        var sent = site.Post("/Account/ResetPassword", "/Account/ResetPassword", ("login", student.Login));
        // The redirect after asking for a reset must not carry a password in its URL.
        Assert.DoesNotContain("Password", sent.Headers.Location!.OriginalString);
        // The page shows the mail address masked as an s and then one star per remaining login
        // character; a six-letter login, for example, gives five stars.
        Assert.Contains("s" + new string('*', student.Login.Length - 1) + "@lanrevan.local", site.Follow(sent));

        var link = ResetLink(student.Id);
        var response = site.Post(link, link, ("Id", student.Id.ToString()), ("Password", "nowe123"));
        Assert.Equal("/Account/Login", response.Headers.Location!.OriginalString);
        Site.As(student.Login, "nowe123");

        // Both the used link and a wrong token lead to the reset error page, so a token works only
        // once.
        foreach (var used in new[] { link, $"/Account/ResetPasswordByUser?token=zly&userId={student.Id}" })
        {
            var refused = site.Get(used);
            Assert.Equal("/Account/ResetError", refused.Headers.Location!.OriginalString);
            Assert.Contains("nieprawidłowy lub został już użyty", site.Follow(refused));
        }
        // An unknown login is refused with its own message.
        var unknown = site.Post("/Account/ResetPassword", "/Account/ResetPassword", ("login", Site.Unique("nikt")));
        AssertRefused(unknown);
        Assert.Contains("Nie znaleziono użytkownika", site.Follow(unknown));
    }

    [Fact]
    public void Change_password_replaces_the_old_one()
    {
        var admin = Site.Admin();
        var student = Fixtures.Student(admin, Fixtures.Group(admin).Name);
        var site = Site.As(student.Login, student.Login);
        var response = site.Post("/Account/ChangePassword", "/Account/ChangePassword", ("Password", "zmienione1"));
        Assert.Contains("Hasło zostało zmienione", site.Follow(response));
        Site.As(student.Login, "zmienione1");
        // The old password no longer logs in.
        AssertRefused(new Site().Post("/Account/Login", "/Account/Login", ("Login", student.Login), ("Password", student.Login)));
    }

    /// <summary>
    /// Case is ignored, so result=false and result=False both count.
    /// </summary>
    static void AssertRefused(HttpResponseMessage response) =>
        Assert.Contains("result=False", response.Headers.Location!.OriginalString, StringComparison.OrdinalIgnoreCase);

    /// <summary>The newest reset link mailed to the user, from the SMTP server's log (raw mails, base64 bodies).</summary>
    static string ResetLink(int userId)
    {
        // Stays null unless a mail matches; later mails overwrite earlier matches, so the newest
        // link wins.
        string link = null;
        foreach (var mail in File.ReadAllText(Path.Combine(Site.Root, ".run/smtp.log")).Split("----- END OF MESSAGE -----"))
        {
            // The body starts after the first blank line, which ends the headers; removing line
            // breaks rejoins wrapped base64.
            var body = mail.Split("\n\n", 2).Last().Replace("\n", "");
            // Parts that are not valid base64, such as the text after the last separator, are
            // skipped.
            try { body = Encoding.UTF8.GetString(Convert.FromBase64String(body)); } catch (FormatException) { continue; }
            // The userId in the pattern keeps out links mailed to other users; a space after the
            // opening quote is allowed.
            var match = Regex.Match(body, $@"href=' ?(http://[^']+/Account/ResetPasswordByUser\?token=\w+&userId={userId})'");
            if (match.Success) link = match.Groups[1].Value;
        }
        Assert.NotNull(link);
        return link;
    }
}
