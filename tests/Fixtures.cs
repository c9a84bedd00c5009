using MySqlConnector;

namespace Tests;

/// <summary>
/// Data the jobs need, made through the program's own pages as a SuperAdmin would; ids are read
/// back from the database.
/// </summary>
public static class Fixtures
{
    public const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=lanrevan;User ID=lanrevan;Password=lanrevan";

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

    public static (string Name, int Id) Group(Site admin)
    {
        var name = Site.Unique("Grupa ");
        admin.Post("/Group/AddGroup", null, ("Name", name));
        return (name, Id("SELECT Id FROM `Groups` WHERE Name = @n", ("@n", name)));
    }

    /// <summary>Registers a student of the group; returns the login, which is also the password.</summary>
    public static (string Login, int Id) Student(Site admin, string groupName, string lastName = "Kowalski")
    {
        var login = Site.Unique("student");
        admin.Post("/Account/Register", "/Account/Register",
            ("User.FirstName", "Jan"), ("User.LastName", lastName), ("User.Login", login), ("User.Password", login),
            ("User.Email", login + "@lanrevan.local"), ("User.Role", "Student"), ("GroupName", groupName));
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
}
