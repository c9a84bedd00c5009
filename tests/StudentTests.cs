using System.Net;
using System.Text;

namespace Tests;

public class StudentTests
{
    [Fact]
    public void Student_list_sorted_by_last_name_and_by_letter()
    {
        var sa = Site.Admin();
        var group = Fixtures.Group(sa).Name;
        var (b, y) = (Fixtures.Student(sa, group, Site.Unique("Bodo")), Fixtures.Student(sa, group, Site.Unique("Ymir")));
        var list = sa.Page("/Student/List");
        GroupTests.Before(list, b.Login, y.Login);
        Assert.Contains($"/Student/Details?userId={y.Id}", list);
        var letter = sa.Page("/Student/GetUserByLastNameLetter?letter=y");
        Assert.Contains(y.Login, letter);
        Assert.DoesNotContain(b.Login, letter);
    }

    [Fact]
    public void Attempts_are_shown_with_answers_and_results_and_deleted_with_the_student()
    {
        var sa = Site.Admin();
        var group = Fixtures.Group(sa).Name;
        var moduleId = Fixtures.Module(sa, group).Id;
        var lessonId = Fixtures.Lesson(sa, group, moduleId).Id;
        var (test, testId) = Fixtures.Test(sa, moduleId, lessonId, 2);
        var (login, id) = Fixtures.Student(sa, group);
        var student = Site.As(login, login);
        student.Get($"/Lesson/GetStudentLessons?moduleId={moduleId}");
        student.Post("/Lesson/AcceptLesson", null, ("lessonId", $"{lessonId}"));
        student.Page($"/Test/Confirmation?testId={testId}&moduleId={moduleId}");
        student.Page("/Test/Solve");
        var q = (int i) => $"{Fixtures.Id($"SELECT Id FROM Questions WHERE Test_Id = {testId} ORDER BY Id LIMIT {i},1")}";
        student.Post("/Test/Solve", null, ("Id", $"{testId}"), ("Question[0].Id", q(0)), ("Question[0].Answer[0].IsChecked", "true"),
            ("Question[1].Id", q(1)), ("Question[1].Answer[0].IsChecked", "false"), ("Question[1].Answer[1].IsChecked", "true"));
        var solvedId = Fixtures.Id($"SELECT Id FROM SolvedTests WHERE User_Id = {id}");

        var result = student.Page("/Student/Result");
        Assert.Contains("<td>1/2</td>", result);
        Assert.Contains("<td>50%</td>", result);
        Assert.Contains("Wynik łączny: 50%", result);

        var solved = sa.Page($"/Student/SolvedTest?solvedTestId={solvedId}");
        Assert.Contains(test, solved);
        Assert.Matches(@"Pytanie 1<br />\s+Udzielona odpowiedź: Odpowiedź 1\s", solved);
        Assert.Matches(@"Pytanie 2<br />\s+Udzielona odpowiedź: Odpowiedź 2\s", solved);

        var details = sa.Page($"/Student/Details?userId={id}");
        Assert.Contains(test, details);
        Assert.Contains($"/Student/SolvedTest?solvedTestId={solvedId}", details);
        Assert.Contains($"/Test/ReviewSolvedTest?testId={solvedId}", details);
        Assert.Contains($"name=\"solvedTestId\" value=\"{solvedId}\"", details);

        Assert.Equal(HttpStatusCode.OK, sa.Post("/Student/Delete", null, ("studentId", $"{id}")).StatusCode);
        Assert.Equal(0, GroupTests.Count("Users WHERE Id = @v", id)); // attempts, answers and progress go by their cascading keys
    }

    [Fact]
    public void Deleting_an_unknown_student_answers_400_with_the_message()
    {
        var response = Site.Admin().Post("/Student/Delete", null, ("studentId", "-1"));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Nie znaleziono użytkownika!", Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(response.ReasonPhrase!)));
    }
}
