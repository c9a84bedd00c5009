/*
 * Covers adding, listing, editing and deleting tests, as well as the student's solve flow and the
 * global test settings. Starting an attempt takes two requests in one session: a confirmation page
 * that must offer the Solve link, then a bare GET of Solve that carries no test id. Refusals
 * redirect to the student's module list, where the message appears. Database queries confirm what
 * the pages claim, such as attempt rows, scores and removed tests.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Tests;

public class TestTests
{
    /// <summary>
    /// Solve takes no test id, so the confirmation request must come first in the same session.
    /// </summary>
    static HttpResponseMessage Start(Site site, Fixtures.Course c, int testId)
    {
        Assert.Contains("/Test/Solve", site.Page($"/Test/Confirmation?testId={testId}&moduleId={c.Module.Id}"));
        return site.Get("/Test/Solve");
    }

    /// <summary>
    /// A refused start must redirect to the module list; the page is HTML-decoded so accented text
    /// compares plainly.
    /// </summary>
    static string Refusal(Site site, Fixtures.Course c, int testId)
    {
        var response = Start(site, c, testId);
        Assert.Equal("/Module/GetStudentModules", response.Headers.Location?.OriginalString);
        return WebUtility.HtmlDecode(site.Follow(response));
    }

    static int Count(string sql, int id) => Fixtures.Id(sql, ("@i", id));

    /// <summary>
    /// Add posts ChosenModule/ChosenLesson and edit posts ModulesNames[0]/LessonsNames[0]. Both
    /// carry one question with four answers, and correct picks which answer is right. The first
    /// four fields (name, type, module, lesson) hold no question.
    /// </summary>
    static (string, string)[] Form(string name, Fixtures.Course c, bool edit, int correct) => [("Name", name), ("Type", "quiz"),
        (edit ? "ModulesNames[0]" : "ChosenModule", c.Module.Id.ToString()), (edit ? "LessonsNames[0]" : "ChosenLesson", c.Lesson.Id.ToString()),
        ("Questions[0].QuestionContent", "Pytanie"), ("Questions[0].Answer1", "A1"), ("Questions[0].Answer2", "A2"),
        ("Questions[0].Answer3", "A3"), ("Questions[0].Answer4", "A4"), ("Questions[0].CorrectAnswer", correct.ToString())];

    [Fact]
    public void Admin_adds_a_test_from_question_rows_and_sees_it_listed_and_previewed()
    {
        var c = Fixtures.NewCourse();
        Assert.Contains($"<option value=\"{c.Module.Id}\">", c.Admin.Page("/Test/Add"));
        Assert.Contains("name=\"Questions[0].CorrectAnswer\"", c.Admin.Page("/Question/QuestionEditorRow"));
        var name = Site.Unique("Test ");
        // With correct set to 4, the preview below must mark only A4 as correct.
        var response = c.Admin.Post("/Test/Add", null, Form(name, c, false, 4));
        Assert.Equal("/Test/GetAllTests", response.Headers.Location?.OriginalString);
        Assert.Contains("Test został dodany.", c.Admin.Follow(response));

        var list = WebUtility.HtmlDecode(c.Admin.Page("/Test/GetAllTests?pageSize=100000"));
        Assert.Matches($"<td>{name}</td>\\s*<td>quiz</td>\\s*<td>{c.Module.Name}</td>\\s*<td>{c.Lesson.Name}</td>", list);
        var preview = c.Admin.Page($"/Test/Preview?testId={Fixtures.Id("SELECT Id FROM Tests WHERE Name = @n", ("@n", name))}");
        Assert.Single(Regex.Matches(preview, "\\(poprawna\\)"));
        Assert.Contains("A4 (poprawna)", preview);
    }

    [Fact]
    public void List_sorts_by_name_descending_and_pages()
    {
        var page = WebUtility.HtmlDecode(Site.Admin().Page("/Test/GetAllTests?sortBy=1&pageSize=2"));
        // With 2 rows per page, the page count is the ceiling of the total divided by 2, computed
        // as (n+1)/2; for example, 7 tests gives 4 pages.
        Assert.Contains($"Strona 1 z {(Fixtures.Id("SELECT COUNT(*) FROM Tests") + 1) / 2}", page);
        // LIMIT with offsets 0 and 1 fetches the first two names in descending order, which must
        // match the first two table rows.
        var expected = new[] { 0, 1 }.Select(i => (string)Fixtures.Scalar("SELECT Name FROM Tests ORDER BY Name DESC LIMIT @i, 1", ("@i", i)));
        Assert.Equal(expected, Regex.Matches(page, "<tr>\\s*<td>(.*?)</td>").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void Edit_replaces_the_questions()
    {
        var c = Fixtures.NewCourse();
        var test = Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 2);
        var form = c.Admin.Page($"/Test/EditTest?testId={test.Id}");
        Assert.Contains($"<option value=\"{c.Module.Id}\" selected>", form);
        Assert.Contains("name=\"Questions[1].QuestionContent\"", form);
        // One new question whose correct answer is 3 must be the only one left, so the sum equals
        // 3 exactly when the two old questions are gone.
        var response = c.Admin.Post("/Test/Edit", null, [("Id", test.Id.ToString()), .. Form(test.Name, c, true, 3)]);
        Assert.Equal("/Test/GetAllTests", response.Headers.Location?.OriginalString);
        Assert.Equal(3, Count("SELECT SUM(CorrectAnswer) FROM Questions WHERE Test_Id = @i", test.Id));
        Assert.Equal(c.Module.Id, Count("SELECT Module_Id FROM Tests WHERE Id = @i", test.Id));
    }

    [Fact]
    public void Delete_removes_the_test_with_its_attempts()
    {
        var c = Fixtures.NewCourse();
        var test = Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 1);
        var student = Fixtures.Learner(c);
        Fixtures.Solve(student.Site, c.Module.Id, test.Id, [0]);

        var response = c.Admin.Post("/Test/DeleteTest", "/Test/GetAllTests", ("testId", test.Id.ToString()));
        Assert.Equal("/Test/GetAllTests", response.Headers.Location?.OriginalString);
        Assert.Contains("Test został usunięty!", c.Admin.Follow(response));
        // Both the attempt rows and the test itself must be gone, so the sum must be 0.
        Assert.Equal(0, Count("SELECT COUNT(*) FROM SolvedTests WHERE Test_Id = @i", test.Id) + Count("SELECT COUNT(*) FROM Tests WHERE Id = @i", test.Id));
        // Deleting the same test again reports that it was not found.
        Assert.Contains("Nie znaleziono testu!", c.Admin.Follow(c.Admin.Post("/Test/DeleteTest", "/Test/GetAllTests", ("testId", test.Id.ToString()))));
    }

    [Fact]
    public void Student_solves_a_test_and_reviews_it()
    {
        var c = Fixtures.NewCourse();
        var test = Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 4);
        var (site, userId) = Fixtures.Learner(c);
        // Four questions get answers [0], [1], none and [0]; the expected score of 2 out of 4 is
        // checked through the redirect below.
        var (page, response) = Fixtures.Solve(site, c.Module.Id, test.Id, [0], [1], [], [0]);
        Assert.Equal(4, Regex.Matches(page, "<fieldset>").Count);
        // The question page must not expose which answer is correct.
        Assert.DoesNotContain("IsCorrect", page);
        // Exactly one log entry for this user mentions the test name.
        Assert.Equal(1, Fixtures.Id("SELECT COUNT(*) FROM UserLogs WHERE UserId = @u AND UserLogMessage LIKE @m", ("@u", userId), ("@m", $"%{test.Name}%")));
        Assert.Equal("/Test/Finish?points=2&questionCount=4", response.Headers.Location?.OriginalString);
        Assert.Matches("Test zakończony!</h1>\\s*<p>Wynik: 2 / 4", site.Follow(response));

        var solvedId = Count("SELECT Id FROM SolvedTests WHERE User_Id = @i", userId);
        var review = site.Page($"/Test/ReviewSolvedTest?testId={solvedId}");
        Assert.Contains("Wynik: 2 / 4", review);
        Assert.Contains("Odpowiedź 1 (poprawna) (wybrana)", review);
        Assert.Contains("Odpowiedź 2 (wybrana)", review);
        // A second learner in the same course is refused this attempt.
        Assert.Equal(HttpStatusCode.Forbidden, Fixtures.Learner(c).Site.Get($"/Test/ReviewSolvedTest?testId={solvedId}").StatusCode);
    }

    [Fact]
    public void Solve_refuses_another_test_while_one_is_unfinished_a_solved_test_and_a_test_without_questions()
    {
        var c = Fixtures.NewCourse();
        var (first, second, empty) = (Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 1), Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 1),
            Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 1));
        // Sending only the first four fields leaves the test with no questions.
        c.Admin.Post("/Test/Edit", null, [("Id", empty.Id.ToString()), .. Form(empty.Name, c, true, 1)[..4]]);
        var (site, userId) = Fixtures.Learner(c);

        // Starting the attempt already creates the SolvedTests row, before any answer is sent.
        Assert.Equal(HttpStatusCode.OK, Start(site, c, first.Id).StatusCode);
        Assert.Equal(1, Count("SELECT COUNT(*) FROM SolvedTests WHERE User_Id = @i", userId));
        // While the first attempt is unfinished, a second test is refused and the unfinished test
        // is named.
        Assert.Contains("Nazwa nieukończonego testu: " + first.Name, Refusal(site, c, second.Id));

        Fixtures.Solve(site, c.Module.Id, first.Id, [0]);
        Assert.Contains("Nie możesz rozwiązać tego testu ponownie.", Refusal(site, c, first.Id));
        Assert.Contains("Test nie ma pytań. Skontaktuj się z Administratorem. Nazwa testu: " + empty.Name, Refusal(site, c, empty.Id));
    }

    [Fact]
    public void An_attempt_started_over_12_hours_ago_is_closed_with_zero_points()
    {
        var c = Fixtures.NewCourse();
        var test = Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 1);
        var (site, userId) = Fixtures.Learner(c);
        Start(site, c, test.Id);
        // 12.5 hours of Central European time, whatever the server's own zone
        Fixtures.Scalar("UPDATE SolvedTests SET StartDate = StartDate - INTERVAL 750 MINUTE WHERE User_Id = @u", ("@u", userId));

        Assert.Contains("Upłynęło 12 godzin", Refusal(site, c, test.Id));
        // The expired attempt gets an end date and a result of 0.
        Assert.Equal(0, Count("SELECT Result FROM SolvedTests WHERE User_Id = @i AND EndDate IS NOT NULL", userId));
    }

    [Fact]
    public void Reset_removes_the_attempt_so_the_student_can_solve_again()
    {
        var c = Fixtures.NewCourse();
        var test = Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 1);
        var (site, userId) = Fixtures.Learner(c);
        Fixtures.Solve(site, c.Module.Id, test.Id, [0]);

        // The student's only attempt id comes straight from SolvedTests.
        var response = c.Admin.Post("/Test/ResetSolvedTest", null, ("solvedTestId", Count("SELECT Id FROM SolvedTests WHERE User_Id = @i", userId).ToString()));
        Assert.Equal($"/Student/Details?userId={userId}", response.Headers.Location?.OriginalString);
        Assert.Contains("Pomyślnie zresetowano podejście do testu", c.Admin.Follow(response));
        Assert.Equal(0, Count("SELECT COUNT(*) FROM SolvedTests WHERE User_Id = @i", userId));
        // With the attempt removed, the same test can be started again.
        Assert.Equal(HttpStatusCode.OK, Start(site, c, test.Id).StatusCode);
    }

    [Fact]
    public void Settings_set_the_minutes_and_the_number_of_questions_drawn()
    {
        var admin = Site.Admin();
        // The settings are global, so the finally block puts back 45 minutes and 30 questions even
        // when an assertion fails.
        try
        {
            Assert.Contains("losowanych do testu: 2", admin.Follow(admin.Post("/Test/SetNumberOfQuestionsInTest", null, ("questionsNumber", "2"))));
            // A non-numeric minute value is refused with an error message.
            Assert.Contains("Nie udało się zmienić czasu", admin.Follow(admin.Post("/Test/SetTestTime", null, ("minutes", "abc"))));
            Assert.Contains("Czas na rozwiązanie testu: 1 minut", admin.Follow(admin.Post("/Test/SetTestTime", null, ("minutes", "1"))));

            var c = Fixtures.NewCourse();
            var test = Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, 4);
            var site = Fixtures.Learner(c).Site;
            var page = site.Follow(Start(site, c, test.Id));
            // With the draw set to 2, only two of the four questions appear.
            Assert.Equal(2, Regex.Matches(page, "<fieldset>").Count);
            // Reads the two JavaScript Date constructors on the page; the month is written as "m -
            // 1", so the raw number is captured. The gap between the two dates must equal the
            // one-minute limit.
            var dates = Regex.Matches(page, @"new Date\((\d+), (\d+) - 1, (\d+), (\d+), (\d+), (\d+)\)")
                .Select(m => m.Groups.Values.Skip(1).Select(g => int.Parse(g.Value)).ToArray())
                .Select(d => new DateTime(d[0], d[1], d[2], d[3], d[4], d[5])).ToList();
            Assert.Equal(TimeSpan.FromMinutes(1), dates[1] - dates[0]);
            // The finish redirect reports only the 2 drawn questions.
            Assert.EndsWith("questionCount=2", Fixtures.Solve(site, c.Module.Id, test.Id, [0], [0]).Sent.Headers.Location!.OriginalString);
        }
        finally
        {
            admin.Post("/Test/SetTestTime", null, ("minutes", "45"));
            admin.Post("/Test/SetNumberOfQuestionsInTest", null, ("questionsNumber", "30"));
        }
    }
}
