using System.Text.RegularExpressions;
using MySqlConnector;

namespace Tests;

/// <summary>
/// Data the tests need, made through the program's own pages as a SuperAdmin would; ids are read
/// back from the database.
/// </summary>
public static class Fixtures
{
    public const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=lanrevan;User ID=lanrevan;Password=lanrevan";

    public record Course(Site Admin, string Group, (string Name, int Id) Module, (string Name, int Id) Lesson);

    public static object Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new MySqlConnection(ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command.ExecuteScalar();
    }

    public static int Id(string sql, params (string Name, object Value)[] parameters) => Convert.ToInt32(Scalar(sql, parameters));

    public static void Before(string page, string first, string second) =>
        Assert.InRange(page.IndexOf(first), 0, page.IndexOf(second) - 1);

    /// <summary>A list shown one row a page has as many pages as the query counts rows.</summary>
    public static void PageCount(Site site, string path, string countSql)
    {
        var before = Id(countSql);
        var pages = int.Parse(Regex.Match(site.Page(path + "PageSize=1&Page=2"), @"Strona 2 z (\d+)").Groups[1].Value);
        Assert.InRange(pages, before, Id(countSql));
    }

    public static (string Name, int Id) Group(Site admin)
    {
        var name = Site.Unique("Grupa ");
        admin.Post("/Group/AddGroup", "/Group/AddGroup", ("Name", name));
        return (name, Id("SELECT Id FROM `Groups` WHERE Name = @n", ("@n", name)));
    }

    /// <summary>Sends the Register form; the password is the login.</summary>
    public static HttpResponseMessage Register(Site admin, string role, string groupName, string login, string lastName = "Kowalski", string email = null) =>
        admin.Post("/Account/Register", "/Account/Register", ("User.FirstName", "Jan"), ("User.LastName", lastName), ("User.Login", login),
            ("User.Password", login), ("User.Email", email ?? login + "@lanrevan.local"), ("User.Role", role), ("GroupName", groupName));

    /// <summary>Registers a student of the group; returns the login, which is also the password.</summary>
    public static (string Login, int Id) Student(Site admin, string groupName, string lastName = "Kowalski")
    {
        var login = Site.Unique("student");
        Register(admin, "Student", groupName, login, lastName);
        return (login, Id("SELECT Id FROM Users WHERE Login = @l", ("@l", login)));
    }

    public static (string Name, int Id) Module(Site admin, string groupName)
    {
        var name = Site.Unique("Moduł ");
        admin.Post("/Module/AddModule", null, ("Name", name), ("Description", "Opis"), ("Groups", groupName));
        return (name, Id("SELECT Id FROM Modules WHERE Name = @n", ("@n", name)));
    }

    public static (string Name, int Id) Lesson(Site admin, string groupName, int moduleId, int minutes = 0)
    {
        var name = Site.Unique("Lekcja ");
        admin.Post("/Lesson/AddLesson", null, ("Name", name), ("TimeForLessonInMinutes", minutes.ToString()),
            ("Groups", groupName), ("ModuleId", moduleId.ToString()));
        return (name, Id("SELECT Id FROM Lessons WHERE Name = @n", ("@n", name)));
    }

    /// <summary>A new group with a module and its first lesson, made by the SuperAdmin.</summary>
    public static Course NewCourse(int minutes = 0)
    {
        var admin = Site.Admin();
        var group = Group(admin).Name;
        var module = Module(admin, group);
        return new Course(admin, group, module, Lesson(admin, group, module.Id, minutes));
    }

    /// <summary>Adds a test after the lesson with the given number of questions; the correct answer of each is 1.</summary>
    public static (string Name, int Id) Test(Site admin, int moduleId, int lessonId, int questions)
    {
        var name = Site.Unique("Test ");
        var fields = new List<(string, string)> { ("Name", name), ("Type", "quiz"), ("ChosenModule", moduleId.ToString()), ("ChosenLesson", lessonId.ToString()) };
        for (var i = 0; i < questions; i++)
        {
            fields.Add(($"Questions[{i}].QuestionContent", $"Pytanie {i + 1}"));
            for (var a = 1; a <= 4; a++)
                fields.Add(($"Questions[{i}].Answer{a}", $"Odpowiedź {a}"));
            fields.Add(($"Questions[{i}].CorrectAnswer", "1"));
        }
        admin.Post("/Test/Add", null, fields.ToArray());
        return (name, Id("SELECT Id FROM Tests WHERE Name = @n", ("@n", name)));
    }

    /// <summary>A student of the course, logged in, who has confirmed its lesson, which unlocks its tests.</summary>
    public static (Site Site, int Id) Learner(Course c)
    {
        var s = Student(c.Admin, c.Group);
        var site = Site.As(s.Login, s.Login);
        site.Page($"/Lesson/GetStudentLessons?moduleId={c.Module.Id}");
        site.Post("/Lesson/AcceptLesson", null, ("lessonId", c.Lesson.Id.ToString()));
        return (site, s.Id);
    }

    /// <summary>Opens the test from its Confirmation page and sends the Solve form with the given answers (0-3) ticked per shown question.</summary>
    public static (string Page, HttpResponseMessage Sent) Solve(Site site, int moduleId, int testId, params int[][] ticks)
    {
        site.Page($"/Test/Confirmation?testId={testId}&moduleId={moduleId}");
        var page = site.Page("/Test/Solve");
        var fields = Regex.Matches(page, "type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"").Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();
        for (var i = 0; i < ticks.Length; i++)
            fields.AddRange(ticks[i].Select(j => ($"Question[{i}].Answer[{j}].IsChecked", "true")));
        return (page, site.Post("/Test/Solve", null, fields.ToArray()));
    }
}
