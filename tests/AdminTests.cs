/*
 * Tests the admin area over HTTP, both as the seeded admin and as students created on the spot.
 * They cover which pages the panel links to and refuses to students, password reset, the activity
 * log and its search, and CSV export of a date range. Each test builds its own group and student
 * through Fixtures. A student signing in is what writes the log entries that the later checks look
 * for.
 */
using System.Net;

namespace Tests;

public class AdminTests
{
    [Fact]
    public void Panel_links_the_admin_pages_and_admin_pages_refuse_a_student()
    {
        var admin = Site.Admin();
        var panel = admin.Page("/Admin/Panel");
        // Each path is matched together with its surrounding quotes, so "/Group/List" can only
        // match an attribute value equal to it and not the start of a longer path.
        foreach (var page in new[] { "Student/List", "Account/Register", "Group/List", "Group/AddGroup", "Module/GetAllModules",
            "Module/AddModule", "Lesson/GetAllLessons", "Lesson/AddLesson", "Lesson/ChangeLessonTimeAvailability", "Test/GetAllTests",
            "Test/Add", "Test/SetTestTime", "Test/SetNumberOfQuestionsInTest", "Excel/ImportUsers", "Excel/ImportTest",
            "Excel/DownloadTestsResults", "Admin/GetAllUsersLogs", "Admin/ExportLogsToFile", "Instruction/Edit" })
            Assert.Contains($"\"/{page}\"", panel);

        var student = Fixtures.Student(admin, Fixtures.Group(admin).Name);
        // Students made by Fixtures.Student sign in with their login as the password, here and in
        // every test below.
        var site = Site.As(student.Login, student.Login);
        // A refused page answers with a redirect to the login page rather than an error status, so
        // the check reads the Location header.
        foreach (var page in new[] { "/Admin/Panel", "/Admin/GetAllUsersLogs", "/Admin/ExportLogsToFile" })
            Assert.StartsWith("/Account/Login", site.Get(page).Headers.Location!.OriginalString);
    }

    [Fact]
    public void Reset_user_password_lets_the_student_log_in_with_it()
    {
        var admin = Site.Admin();
        var student = Fixtures.Student(admin, Fixtures.Group(admin).Name);
        var response = admin.Post("/Admin/ResetUserPassword", "/Student/Details?userId=" + student.Id, ("Id", student.Id.ToString()), ("Password", "reset123"));
        Assert.Equal($"/Student/Details?userId={student.Id}&successfullyChangedPassword=True", response.Headers.Location!.OriginalString);
        Assert.Contains("Hasło zostało zmienione", admin.Follow(response));
        // Signing in with the new password is the proof that the reset took effect.
        Site.As(student.Login, "reset123");

        // Id 0 matches no user, so the same redirect comes back with the flag set to False.
        var unknown = admin.Post("/Admin/ResetUserPassword", "/Student/Details?userId=" + student.Id, ("Id", "0"), ("Password", "x"));
        Assert.EndsWith("successfullyChangedPassword=False", unknown.Headers.Location!.OriginalString);
    }

    [Fact]
    public void Student_login_shows_in_the_activity_log_and_search_narrows_it()
    {
        var admin = Site.Admin();
        var group = Fixtures.Group(admin).Name;
        // Only the first student gets a chosen last name, so the full name Jan Logowski identifies
        // its row below.
        var (one, other) = (Fixtures.Student(admin, group, "Logowski"), Fixtures.Student(admin, group));
        Site.As(one.Login, one.Login);
        Site.As(other.Login, other.Login);

        var all = admin.Page("/Admin/GetAllUsersLogs");
        // [^<]+ skips the date cell, whose time is not known in advance, while the name and
        // message cells must sit on either side of it.
        Assert.Matches($"<td>Jan Logowski</td><td>[^<]+</td><td>Logowanie do systemu {one.Login}</td>", all);
        Assert.Contains("Logowanie do systemu " + other.Login, all);

        var found = admin.Follow(admin.Post("/Admin/GetAllUsersLogs", null, ("SearchModel", one.Login)));
        Assert.Contains("Logowanie do systemu " + one.Login, found);
        // Logins from Site.Unique are distinct, so the other login showing up anywhere on the page
        // would mean the search did not narrow the list.
        Assert.DoesNotContain(other.Login, found);

        var empty = admin.Follow(admin.Post("/Admin/GetAllUsersLogs", null, ("SearchModel", "")));
        Assert.Contains("Logowanie do systemu " + other.Login, empty);
    }

    [Fact]
    public void Export_answers_csv_of_the_range_with_the_end_day_whole()
    {
        var admin = Site.Admin();
        var student = Fixtures.Student(admin, Fixtures.Group(admin).Name, "Eksportowy");
        Site.As(student.Login, student.Login);
        // The day is read from the stored log row, so the range follows the server's date and not
        // the test machine's clock.
        var day = (DateTime)Fixtures.Scalar("SELECT CreateDate FROM UserLogs WHERE UserId = @u", ("@u", student.Id));
        admin.Page("/Admin/ExportLogsToFile");

        // From and to are the same day and the entry still appears, so a log made at any hour of
        // day D falls inside the range D to D.
        var response = admin.Post("/Admin/ExportLogsToFile", null, ("FromDate", day.ToString("yyyy-MM-dd")), ("ToDate", day.ToString("yyyy-MM-dd")));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("text/csv", response.Content.Headers.ContentType!.MediaType);
        Assert.Equal($"historia_od_{day:dd-MM-yyyy}_do_{day:dd-MM-yyyy}.csv", response.Content.Headers.ContentDisposition!.FileName);
        // TrimStart drops a UTF-8 byte order mark the file may begin with, so the header check
        // starts at the first quote.
        var csv = System.Text.Encoding.UTF8.GetString(response.Content.ReadAsByteArrayAsync().Result).TrimStart('\uFEFF');
        Assert.StartsWith("\"ID ucznia\",\"Imię i nazwisko ucznia\",\"Data\",\"Treść\"", csv);
        Assert.Contains($"\"{student.Id}\",\"Jan Eksportowy\",", csv);
        Assert.Contains($"\"Logowanie do systemu {student.Login}\"", csv);

        // A range covering the two days before the log day must leave the entry out.
        var before = admin.Post("/Admin/ExportLogsToFile", null, ("FromDate", day.AddDays(-2).ToString("yyyy-MM-dd")), ("ToDate", day.AddDays(-1).ToString("yyyy-MM-dd")));
        Assert.DoesNotContain(student.Login, before.Content.ReadAsStringAsync().Result);
    }
}
