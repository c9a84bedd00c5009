/*
 * Checks the student administration pages and a student's own result page against a real solved
 * attempt. Solved builds a course, adds a two-question test and lets a fresh learner answer it,
 * then collects the ids and the question texts in the order they were shown. The detail, review,
 * result and delete tests each call Solved for their own data and compare the pages with those
 * values.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Tests;

public class StudentTests
{
    record Attempt(Site Admin, Site Student, int StudentId, string Test, int SolvedId, string[] Shown);

    /// <summary>A student who solved a two-question test: the first shown question right, the second wrong.</summary>
    static Attempt Solved()
    {
        var c = Fixtures.NewCourse();
        var test = Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 2);
        var (site, id) = Fixtures.Learner(c);
        // Question texts are read from the legends of the page, because the order they are shown
        // in decides which answer each one received.
        var page = Fixtures.Solve(site, c.Module.Id, test.Id, [0], [1]).Page;
        var shown = Regex.Matches(page, @"<legend>\d+\. (.*?)</legend>").Select(m => m.Groups[1].Value).ToArray();
        // The new learner has only this one attempt, so the query returns a single id.
        return new Attempt(c.Admin, site, id, test.Name, Fixtures.Id("SELECT Id FROM SolvedTests WHERE User_Id = @u", ("@u", id)), shown);
    }

    [Fact]
    public void Student_list_sorted_by_last_name_and_by_letter()
    {
        var sa = Site.Admin();
        var group = Fixtures.Group(sa).Name;
        // The Bodo and Ymir prefixes make the two unique names sort apart and give only the second
        // one a starting y.
        var (b, y) = (Fixtures.Student(sa, group, Site.Unique("Bodo")), Fixtures.Student(sa, group, Site.Unique("Ymir")));
        var list = sa.Page("/Student/List");
        Fixtures.Before(list, b.Login, y.Login);
        Assert.Contains($"/Student/Details?userId={y.Id}", list);
        var letter = sa.Page("/Student/GetUserByLastNameLetter?letter=y");
        Assert.Contains(y.Login, letter);
        Assert.DoesNotContain(b.Login, letter);
    }

    [Fact]
    public void Details_show_the_password_form_and_the_attempts()
    {
        var a = Solved();
        var details = a.Admin.Page($"/Student/Details?userId={a.StudentId}");
        Assert.Contains("action=\"/Admin/ResetUserPassword\"", details);
        Assert.Contains(a.Test, details);
        Assert.Contains($"/Student/SolvedTest?solvedTestId={a.SolvedId}", details);
        Assert.Contains($"/Test/ReviewSolvedTest?testId={a.SolvedId}", details);
        Assert.Contains($"name=\"solvedTestId\" value=\"{a.SolvedId}\"", details);
    }

    [Fact]
    public void Solved_test_shows_the_given_answers()
    {
        var a = Solved();
        var solved = a.Admin.Page($"/Student/SolvedTest?solvedTestId={a.SolvedId}");
        Assert.Contains(a.Test, solved);
        // The first shown question received answer index 0, displayed as answer 1, and the second
        // received index 1, displayed as answer 2.
        Assert.Matches($@"{a.Shown[0]}<br />\s+Udzielona odpowiedź: Odpowiedź 1\s", solved);
        Assert.Matches($@"{a.Shown[1]}<br />\s+Udzielona odpowiedź: Odpowiedź 2\s", solved);
        // A different student, from a fresh Solved call, is refused another user's attempt with
        // Forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, Solved().Student.Get($"/Student/SolvedTest?solvedTestId={a.SolvedId}").StatusCode);
    }

    [Fact]
    public void Result_shows_points_and_percentages()
    {
        var result = Solved().Student.Page("/Student/Result");
        // One of two answers right gives 1/2 and 50%.
        Assert.Contains("<td>1/2</td>", result);
        Assert.Contains("<td>50%</td>", result);
        Assert.Contains("Wynik łączny: 50%", result);
    }

    [Fact]
    public void Delete_removes_the_student_with_the_attempts_and_answers_400_for_an_unknown_one()
    {
        var a = Solved();
        var form = $"/Student/Details?userId={a.StudentId}";
        // Without an anti-forgery token the delete must fail.
        Assert.NotEqual(HttpStatusCode.OK, a.Admin.Post("/Student/Delete", null, ("studentId", $"{a.StudentId}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, a.Admin.Post("/Student/Delete", form, ("studentId", $"{a.StudentId}")).StatusCode);
        Assert.Equal(0, Fixtures.Id("SELECT COUNT(*) FROM Users WHERE Id = @i", ("@i", a.StudentId)));

        // Any page's token passes the forgery check, so the now-unknown id reaches the action and
        // gets a 400.
        var response = a.Admin.Post("/Student/Delete", "/Account/ChangePassword", ("studentId", $"{a.StudentId}"));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The reason phrase arrives as UTF-8 bytes read as Latin-1; converting back recovers the
        // Polish text.
        Assert.Equal("Nie znaleziono użytkownika!", Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(response.ReasonPhrase!)));
    }
}
