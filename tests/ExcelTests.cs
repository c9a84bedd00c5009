/*
 * Tests spreadsheet import and export by downloading the site's own templates, filling them with
 * NPOI and uploading them. Each test then checks the result page and the database rows. Template
 * fetches and optionally checks a header, Fill appends rows to it, and ImportTest uploads test
 * sheets and follows the redirect to read the messages. The results download is read back as an
 * xls workbook and flattened into a grid of strings.
 */
using System.Net;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace Tests;

public class ExcelTests
{
    /// <summary>The template with the rows appended below its header.</summary>
    static byte[] Fill(byte[] template, params object[][] rows)
    {
        var book = new XSSFWorkbook(new MemoryStream(template));
        var sheet = book.GetSheetAt(0);
        foreach (var row in rows)
        {
            // LastRowNum + 1 puts each new row under the last one. On a template holding only the
            // header row 0, the first data row lands at index 1, which is why the site's messages
            // number it as row 2.
            var r = sheet.CreateRow(sheet.LastRowNum + 1);
            // Ints become numeric cells and strings become text cells, while a null leaves the
            // cell out; this is how the tests send an empty field.
            for (var i = 0; i < row.Length; i++)
                if (row[i] is int n) r.CreateCell(i).SetCellValue(n);
                else if (row[i] != null) r.CreateCell(i).SetCellValue((string)row[i]);
        }
        // The workbook is written to a fresh stream, so the template bytes passed in are never
        // changed and can be filled again.
        var stream = new MemoryStream();
        book.Write(stream);
        return stream.ToArray();
    }

    static byte[] Template(Site site, string action, string header = null)
    {
        // The action is appended to the path, so "Users" fetches /Excel/GetTemplateToImportUsers.
        var bytes = site.Get("/Excel/GetTemplateToImport" + action).Content.ReadAsByteArrayAsync().Result;
        // With a header given, the first row's cells are joined with "|" and compared to it, so a
        // renamed or reordered column fails here.
        if (header != null)
            Assert.Equal(header, string.Join("|", new XSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0).GetRow(0).Cells));
        return bytes;
    }

    static string ImportTest(Site admin, byte[] file, bool addToExisting)
    {
        var response = admin.Upload("/Excel/ImportTest", "fileToImport", "test.xlsx", file, ("addToExisting", addToExisting ? "true" : "false"));
        // A successful upload redirects back to the form. The ?. turns a missing Location into a
        // failed equality check instead of an exception.
        Assert.Equal("/Excel/ImportTest", response.Headers.Location?.OriginalString);
        // The page is HTML-decoded so messages with quotes, such as a test name in "…", match the
        // plain strings in the checks.
        return WebUtility.HtmlDecode(admin.Follow(response));
    }

    [Fact]
    public void Filled_users_template_registers_every_row_as_a_student_of_the_group()
    {
        var admin = Site.Admin();
        var group = Fixtures.Group(admin);
        var template = Template(admin, "Users", "Lp.|Imię|Nazwisko|Login|Hasło|Grupa|E-mail");
        // Site.Unique makes the logins new on every run, so the rows never collide with users left
        // by earlier runs.
        var (first, second) = (Site.Unique("xl"), Site.Unique("xl"));
        var file = Fill(template, [1, "Anna", "Nowak", first, "haslo1", group.Name, first + "@lanrevan.local"],
            [2, "Piotr", "Zieliński", second, "haslo2", group.Name, second + "@lanrevan.local"]);

        var page = admin.Upload("/Excel/ImportUsers", "fileToImport", "users.xlsx", file).Content.ReadAsStringAsync().Result;
        Assert.Contains($"Zarejestrowano: {first}, Użytkownik: Anna Nowak", page);
        Assert.Contains($"Zarejestrowano: {second}", page);
        // Both rows must be saved with the Student role and the group named in the sheet.
        Assert.Equal(2, Fixtures.Id("SELECT COUNT(*) FROM Users WHERE Login IN (@a, @b) AND Role = 'Student' AND Group_Id = @g",
            ("@a", first), ("@b", second), ("@g", group.Id)));
        Site.As(first, "haslo1");
    }

    [Fact]
    public void Users_import_saves_none_when_a_row_is_refused_and_rejects_other_files()
    {
        var admin = Site.Admin();
        // Before any upload the page shows no import result section.
        Assert.DoesNotContain("Wynik importu", admin.Page("/Excel/ImportUsers"));
        var (fresh, noMail, noPassword) = (Site.Unique("xl"), Site.Unique("xl"), Site.Unique("xl"));
        // Row 1 is valid on its own; row 2 reuses the admin's login, row 3 has no e-mail, row 4
        // repeats row 1's login and row 5 has no password, all with an empty group.
        var file = Fill(Template(admin, "Users"), [1, "Anna", "Nowak", fresh, "h", "", fresh + "@lanrevan.local"],
            [2, "Jan", "Taki", Site.AdminLogin, "h", "", "a@lanrevan.local"], [3, "Ewa", "Bez", noMail, "h", "", null],
            [4, "Ola", "Druga", fresh, "h", "", "ola@lanrevan.local"], [5, "Olek", "Bez", noPassword, null, "", "olek@lanrevan.local"]);

        var page = admin.Upload("/Excel/ImportUsers", "fileToImport", "users.xlsx", file).Content.ReadAsStringAsync().Result;
        // The valid first row is reported as not registered because another row failed, so the
        // import is all or nothing.
        Assert.Contains($"Nie zarejestrowano (błąd w innym wierszu): {fresh}, Użytkownik: Anna Nowak", page);
        Assert.DoesNotContain("Zarejestrowano:", page);
        Assert.Contains($"Login zajęty: {Site.AdminLogin}, Użytkownik: Jan Taki", page);
        Assert.Contains($"Login zajęty: {noMail}", page);
        Assert.Contains($"Login zajęty: {fresh}, Użytkownik: Ola Druga", page);
        Assert.Contains($"Login zajęty: {noPassword}", page);
        // Neither the valid row nor the row without e-mail reached the Users table.
        Assert.Equal(0, Fixtures.Id("SELECT COUNT(*) FROM Users WHERE Login IN (@a, @b)", ("@a", fresh), ("@b", noMail)));

        // A valid workbook under a .txt name and an .xlsx name holding bytes that are not a
        // workbook are both refused with the same message.
        foreach (var (name, content) in new[] { ("users.txt", file), ("broken.xlsx", "nie excel"u8.ToArray()) })
            Assert.Contains("Niedopuszczalna wartość", admin.Upload("/Excel/ImportUsers", "fileToImport", name, content).Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void Filled_test_template_creates_a_test_and_adds_questions_to_it_only_when_asked()
    {
        var (admin, _, module, lesson) = Fixtures.NewCourse();
        var template = Template(admin, "Test",
            "Nazwa testu|Poprzedzająca lekcja|Moduł|Pytanie|Odpowiedź 1|Odpowiedź 2|Odpowiedź 3|Odpowiedź 4|Poprawna odpowiedź");
        var name = Site.Unique("Test ");
        // All rows share the test name, lesson and module, so they belong to one test; only the
        // question and the correct answer vary.
        object[] Row(string question, int correct) => [name, lesson.Name, module.Name, question, "a", "b", "c", "d", correct];

        // Without addToExisting, a test that is not yet present is created from the two rows.
        Assert.Contains("Dodano test/testy!", ImportTest(admin, Fill(template, Row("P1", 2), Row("P2", 4)), false));
        var id = Fixtures.Id("SELECT Id FROM Tests WHERE Name = @n AND Module_Id = @m AND PreviousLessonId = @l", ("@n", name), ("@m", module.Id), ("@l", lesson.Id));
        // The correct answer is stored as the number given in the sheet, so 4 stays 4.
        Assert.Equal(4, Fixtures.Id("SELECT CorrectAnswer FROM Questions WHERE Test_Id = @t AND QuestionContent = 'P2'", ("@t", id)));

        var again = Fill(template, Row("P3", 1));
        // The same name, lesson and module sent again without addToExisting is refused as already
        // existing.
        Assert.Contains($"Taki test: \"{name}\" po lekcji: \"{lesson.Name}\" dla modułu: \"{module.Name}\" już istnieje!", ImportTest(admin, again, false));
        Assert.Contains("Dodano test/testy!", ImportTest(admin, again, true));
        // Two questions from the first import plus one added to the existing test gives 3.
        Assert.Equal(3, Fixtures.Id("SELECT COUNT(*) FROM Questions WHERE Test_Id = @t", ("@t", id)));
    }

    [Fact]
    public void Test_import_lists_every_validation_message_and_saves_nothing()
    {
        var (admin, group, module, lesson) = Fixtures.NewCourse();
        // This lesson belongs to another module of the same group, which sets up the
        // lesson-not-in-module message.
        var elsewhere = Fixtures.Lesson(admin, group, Fixtures.Module(admin, group).Id).Name;
        var name = Site.Unique("Test ");
        // Each row breaks one rule: correct answer 5 is outside 1-4, the question is missing, the
        // module is unknown, and the lesson is in another module.
        var file = Fill(Template(admin, "Test"), [name, lesson.Name, module.Name, "P1", "a", "b", "c", "d", 5],
            [name, lesson.Name, module.Name, null, "a", "b", "c", "d", 1],
            [name + "x", lesson.Name, "Brak modułu", "P3", "a", "b", "c", "d", 1],
            [name + "y", elsewhere, module.Name, "P4", "a", "b", "c", "d", 1]);

        var page = ImportTest(admin, file, false);
        Assert.Contains($"Lekcji \"{elsewhere}\" nie ma w module \"{module.Name}\"!", page);
        // The first data row is sheet index 1 and is reported as row 2. In the same way, the
        // missing question in the second data row is at index 2 and column index 3, reported as
        // row 3, column 4.
        Assert.Contains("Sprawdź czy 'Poprawna odpowiedź' w rzędzie 2, jest liczbą całkowitą z przedziału 1-4", page);
        Assert.Contains("Brak treści pytania rzędzie 3, kolumna 4", page);
        Assert.Contains("Modół \"Brak modułu\" nie istnieje!", page);
        Assert.Contains("Testy nie zostały dodane", page);
        // The LIKE pattern covers name, name + "x" and name + "y", so none of the four rows may
        // have created a test.
        Assert.Equal(0, Fixtures.Id("SELECT COUNT(*) FROM Tests WHERE Name LIKE @n", ("@n", name + "%")));

        // The same xlsx bytes under an .xls name fail while the data is being converted.
        var xls = admin.Upload("/Excel/ImportTest", "fileToImport", "test.xls", file, ("addToExisting", "false"));
        Assert.Contains("Błąd podczas konwertowania danych jednego z testów!", WebUtility.HtmlDecode(admin.Follow(xls)));
        // Posting the form without a file asks for one.
        var none = admin.Post("/Excel/ImportTest", null, ("addToExisting", "false"));
        Assert.Contains("Wybierz plik", admin.Follow(none));
    }

    [Fact]
    public void Tests_results_download_holds_each_students_points_and_date_under_the_solved_tests_only()
    {
        var c = Fixtures.NewCourse();
        // Three tests with 2, 2 and 1 questions; the third is never solved.
        var tests = new[] { 2, 2, 1 }.Select(questions => Fixtures.Test(c.Admin, c.Module.Id, c.Lesson.Id, questions)).ToArray();
        // Each pass makes a new learner who solves only tests[i]. The two passes differ in the
        // last answer, which is why the expected scores are 2/2 and 1/2.
        for (var i = 0; i < 2; i++)
            Fixtures.Solve(Fixtures.Learner(c).Site, c.Module.Id, tests[i].Id, [0], [i]);
        // Each test is solved once, so querying by test id finds a single EndDate, formatted the
        // way the cell shows it.
        string Date(int test) => ((DateTime)Fixtures.Scalar("SELECT EndDate FROM SolvedTests WHERE Test_Id = @t", ("@t", test))).ToString("yyyy-MM-dd HH:mm");

        string[][] Download(bool allTests)
        {
            // AllTests is posted as True or False, the text bool gives.
            var response = c.Admin.Post("/Excel/DownloadTestsResults", "/Excel/DownloadTestsResults", ("AllTests", $"{allTests}"));
            Assert.Equal("application/vnd.ms-excel", response.Content.Headers.ContentType!.MediaType);
            var sheet = new HSSFWorkbook(response.Content.ReadAsStream()).GetSheetAt(0);
            // The width comes from the header row, and a missing cell reads as "" so unsolved
            // results compare as empty strings.
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => Enumerable.Range(0, sheet.GetRow(0).LastCellNum)
                .Select(i => sheet.GetRow(r).GetCell(i)?.ToString() ?? "").ToArray()).ToArray();
        }

        var rows = Download(false);
        // Result columns are found by test name in the header, with each date in the column right
        // after its points.
        var (first, second) = (Array.IndexOf(rows[0], tests[0].Name), Array.IndexOf(rows[0], tests[1].Name));
        Assert.Equal(["Lp.", "Imię", "Nazwisko", "Grupa"], rows[0][..4]);
        Assert.Equal(("Data", "Data"), (rows[0][first + 1], rows[0][second + 1]));
        Assert.DoesNotContain(tests[2].Name, rows[0]);
        // Column 3 is the group, so only this course's learners are compared, even when other
        // tests have put rows into the sheet.
        var group = rows.Where(r => r[3] == c.Group).Select(r => (r[first], r[first + 1], r[second], r[second + 1]));
        // Each learner has points and a date only under the test they solved.
        Assert.Contains(("2/2", Date(tests[0].Id), "", ""), group);
        Assert.Contains(("", "", "1/2", Date(tests[1].Id)), group);

        // With AllTests set, the unsolved third test gets a column as well.
        Assert.Contains(tests[2].Name, Download(true)[0]);
    }
}
