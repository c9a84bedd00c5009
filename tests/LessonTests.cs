/*
 * Tests lessons from both sides. As a student, confirming lessons and solving tests unlocks what
 * follows, and the lesson time switch controls the confirm button. As the admin, the tests cover
 * the sorted and paged lists, adding, deleting and editing lessons, and converting and importing
 * docx files. Lesson HTML is read straight from the database, and images are checked both in the
 * local sftp folder and over HTTP. The helpers pull image URLs out of the stored HTML and map them
 * to files.
 */
using System.Text.RegularExpressions;
using NPOI.XWPF.UserModel;

namespace Tests;

public class LessonTests
{
    /// <summary>
    /// Two different base64 strings uploaded as PNG data, so each saved image can be matched to its
    /// source bytes.
    /// </summary>
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";
    const string Png2 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";

    /// <summary>
    /// The message is a LIKE pattern, so callers wrap parts in % to match a lesson name inside a
    /// longer log text.
    /// </summary>
    static int Logs(int userId, string message) =>
        Fixtures.Id("SELECT COUNT(*) FROM UserLogs WHERE UserId = @u AND UserLogMessage LIKE @m", ("@u", userId), ("@m", message));

    /// <summary>
    /// Builds a docx with one text paragraph and one picture paragraph holding the Png bytes, for
    /// the convert and import tests.
    /// </summary>
    static byte[] Docx(string text)
    {
        var doc = new XWPFDocument();
        doc.CreateParagraph().CreateRun().SetText(text);
        doc.CreateParagraph().CreateRun().AddPicture(new MemoryStream(Convert.FromBase64String(Png)), (int)PictureType.PNG, "img.png", 9525, 9525);
        var stream = new MemoryStream();
        doc.Write(stream);
        return stream.ToArray();
    }

    static string Document(int id) => (string)Fixtures.Scalar("SELECT LessonsDocument FROM Lessons WHERE Id = @i", ("@i", id));

    /// <summary>
    /// Strips the image URL prefix and puts the rest under .run/sftp in the test root, so an image
    /// whose URL ends in Mod/Lek/img.png maps to .run/sftp/Mod/Lek/img.png.
    /// </summary>
    static string SftpFile(string url) => Path.Combine(Site.Root, ".run/sftp", url["http://lessons.example/atum_files/".Length..]);

    /// <summary>
    /// Collects every .png URL under the lesson image prefix, in the order the stored HTML holds
    /// them.
    /// </summary>
    static List<string> Images(string html) => Regex.Matches(html, "http://lessons.example/atum_files/[^\"]+\\.png").Select(m => m.Value).ToList();

    [Fact]
    public void Confirmed_lessons_and_solved_tests_unlock_what_follows()
    {
        var (admin, group, module, first) = Fixtures.NewCourse();
        var second = Fixtures.Lesson(admin, group, module.Id);
        var third = Fixtures.Lesson(admin, group, module.Id);
        // The test has one question and comes after the second lesson, so it sits between the
        // second and third lessons.
        var test = Fixtures.Test(admin, module.Id, second.Id, 1);
        var student = Fixtures.Student(admin, group);
        var site = Site.As(student.Login, student.Login);

        // A module of the same group that has no lessons sends the student back to the module list
        // with a message.
        var empty = site.Get($"/Lesson/GetStudentLessons?moduleId={Fixtures.Module(admin, group).Id}");
        Assert.Equal("/Module/GetStudentModules", empty.Headers.Location!.OriginalString);
        Assert.Contains("Nie znaleziono lekcji w tym module", site.Follow(empty));

        var list = site.Page($"/Lesson/GetStudentLessons?moduleId={module.Id}");
        Assert.Contains(module.Name, list);
        Assert.Contains($"DisplayLesson?lessonId={first.Id}", list);
        // Only the first lesson is open before anything is confirmed.
        Assert.DoesNotContain(second.Name, list);

        Assert.Contains("action=\"/Lesson/AcceptLesson\"", site.Page($"/Lesson/DisplayLesson?lessonId={first.Id}"));
        // Opening the lesson writes one viewing log entry that names it.
        Assert.Equal(1, Logs(student.Id, $"Przeglądanie%{first.Name}%"));

        HttpResponseMessage Accept(int id) => site.Post("/Lesson/AcceptLesson", null, ("lessonId", id.ToString()));
        var accepted = Accept(first.Id);
        // Confirming redirects back to the module's lesson list.
        Assert.Equal($"/Lesson/GetStudentLessons?moduleId={module.Id}", accepted.Headers.Location!.OriginalString);
        list = site.Follow(accepted);
        Assert.Contains(first.Name + "</a> (ukończona)", list);
        Assert.Contains($"DisplayLesson?lessonId={second.Id}", list);
        // No test link is shown yet, because the test follows the second lesson.
        Assert.DoesNotContain("Confirmation", list);
        Assert.Equal(1, Logs(student.Id, $"Potwierdzenie%{first.Name}%"));
        // A confirmed lesson no longer offers the confirm form.
        Assert.DoesNotContain("AcceptLesson", site.Page($"/Lesson/DisplayLesson?lessonId={first.Id}"));

        // The test after the second lesson unlocks, the third waits for it; confirming back never moves back.
        Accept(second.Id);
        list = site.Follow(Accept(first.Id));
        Assert.Contains(second.Name + "</a> (ukończona)", list);
        // The & in the link is HTML-encoded as &amp; in the page.
        Assert.Contains($"/Test/Confirmation?testId={test.Id}&amp;moduleId={module.Id}", list);
        Assert.DoesNotContain(third.Name, list);

        Fixtures.Solve(site, module.Id, test.Id, [0]);
        list = site.Page($"/Lesson/GetStudentLessons?moduleId={module.Id}");
        // Solving the one-question test correctly shows 1 / 1 points and opens the third lesson.
        Assert.Contains("wynik 1 / 1 pkt", list);
        Assert.Contains($"DisplayLesson?lessonId={third.Id}", list);
    }

    [Fact]
    public void Lesson_time_switch_controls_confirm_button()
    {
        // The course's lesson has 5 minutes set, which is what the timed page shows later.
        var (admin, group, module, lesson) = Fixtures.NewCourse(5);
        var student = Fixtures.Student(admin, group);
        var site = Site.As(student.Login, student.Login);
        const string Form = "/Lesson/ChangeLessonTimeAvailability";
        // The switch is site-wide, so finally turns it back on even when a check inside fails.
        string Switch(string on) => admin.Follow(admin.Post(Form, Form, ("availability", on)));
        try
        {
            Assert.Contains("Wyłączono czas w lekcjach", Switch("false"));
            var page = site.Page($"/Lesson/DisplayLesson?lessonId={lesson.Id}");
            // With time off, the confirm button is rendered without disabled, and no timer text is
            // shown.
            Assert.Contains("id=\"accept\" >", page);
            Assert.DoesNotContain("Czas na lekcję", page);
        }
        finally
        {
            Assert.Contains("Włączono czas w lekcjach", Switch("true"));
        }
        var timed = site.Page($"/Lesson/DisplayLesson?lessonId={lesson.Id}");
        Assert.Contains("Czas na lekcję: 5 min", timed);
        // With time on, the button starts disabled and the 5 minutes are shown.
        Assert.Contains("id=\"accept\" disabled", timed);
    }

    [Fact]
    public void Lesson_lists_are_paged_sorted_and_json()
    {
        var (admin, group, module, a) = Fixtures.NewCourse();
        var b = Fixtures.Lesson(admin, group, module.Id);
        // Ordinal comparison decides which name the ascending list must show first.
        var (low, high) = string.CompareOrdinal(a.Name, b.Name) < 0 ? (a.Name, b.Name) : (b.Name, a.Name);

        var asc = admin.Page($"/Lesson/ListModuleLessons?moduleId={module.Id}");
        Assert.True(asc.IndexOf(low) < asc.IndexOf(high));
        Assert.Contains($"ConvertLesson?lessonId={a.Id}", asc);
        var desc = admin.Page($"/Lesson/ListModuleLessons?moduleId={module.Id}&sortBy=SortByNameDesc");
        Assert.True(desc.IndexOf(high) < desc.IndexOf(low));
        // With one lesson per page, the two lessons make two pages, and page 2 holds the later
        // name.
        var page2 = admin.Page($"/Lesson/ListModuleLessons?moduleId={module.Id}&pageSize=1&page=2");
        Assert.Contains("Strona 2 z 2", page2);
        Assert.Contains(high, page2);
        Assert.DoesNotContain(low, page2);

        Assert.Contains("Strona 1 z", admin.Page("/Lesson/GetAllLessons"));
        // The doubled braces write literal braces inside the interpolated string, giving the
        // expected JSON object.
        Assert.Contains($"{{\"Id\":{a.Id},\"Name\":\"{a.Name}\"}}", admin.Page($"/Lesson/GetModuleLessons?moduleId={module.Id}"));
    }

    [Fact]
    public void Add_lesson_to_group_module_and_errors()
    {
        var (admin, group, module, _) = Fixtures.NewCourse();
        Assert.Contains($"<option value=\"{group}\">", admin.Page("/Lesson/AddLesson"));
        // The group name goes in the query string, so it is escaped.
        var json = admin.Post("/Lesson/GetGroupModules?groupName=" + Uri.EscapeDataString(group), null).Content.ReadAsStringAsync().Result;
        Assert.Contains($"{{\"Id\":{module.Id},\"Name\":\"{module.Name}\"}}", json);
        var other = Fixtures.Module(admin, Fixtures.Group(admin).Name);
        var name = Site.Unique("Lekcja ");

        static string Error(string message) => $"<p class=\"error\">{message}</p>";
        // Each call uses a new unique lesson name unless one is given, so only the duplicate check
        // reuses a name.
        string Add(string minutes, string groupName, int moduleId, string lesson = null) => admin.Follow(admin.Post("/Lesson/AddLesson", null,
            ("Name", lesson ?? Site.Unique("Lekcja ")), ("TimeForLessonInMinutes", minutes), ("Groups", groupName), ("ModuleId", moduleId.ToString())));

        Assert.Contains("Dodano nową lekcję", Add("10", group, module.Id, name));
        Assert.Contains(Error("Istnieje już lekcja o takiej nazwie w tym module"), Add("10", group, module.Id, name));
        // 1001 is one above the allowed 0-1000.
        Assert.Contains(Error("Niepoprawny zakres minut (dopuszczalny 0-1000)"), Add("1001", group, module.Id));
        // The module belongs to a different group, so it is not found among this group's modules.
        Assert.Contains(Error("Nie znaleziono modułu grupy"), Add("1", group, other.Id));
        Assert.Contains(Error("Nie znaleziono grupy"), Add("1", Site.Unique("brak"), module.Id));
        // Module id 0 matches no module.
        Assert.Contains(Error("Nie znaleziono modułu"), Add("1", group, 0));
    }

    [Fact]
    public void Delete_lesson()
    {
        var (admin, _, _, lesson) = Fixtures.NewCourse();
        var response = admin.Post("/Lesson/DeleteLesson", "/Lesson/GetAllLessons", ("lessonId", lesson.Id.ToString()));
        // After deletion the redirect goes to the module list, not back to the page the form was
        // posted from.
        Assert.Equal("/Module/GetAllModules", response.Headers.Location!.OriginalString);
        Assert.Contains("Lekcja została usunięty", admin.Follow(response));
        Assert.Equal(0, Fixtures.Id("SELECT COUNT(*) FROM Lessons WHERE Id = @i", ("@i", lesson.Id)));
    }

    [Fact]
    public void Edit_lesson_uploads_images_and_deletes_unused()
    {
        var (admin, _, module, lesson) = Fixtures.NewCourse();
        Assert.Contains($"value=\"{lesson.Name}\"", admin.Page($"/Lesson/EditLesson?lessonId={lesson.Id}"));

        string Save(string html) => admin.Follow(admin.Post("/Lesson/EditLesson", null,
            ("Id", lesson.Id.ToString()), ("Name", lesson.Name), ("TimeForLessonInMinutes", "7"), ("LessonsDocument", html)));

        var pngs = new[] { Png, Png2 }.Select(Convert.FromBase64String).ToArray();
        // Both images are sent inline as data URLs and must be stored as separate files, with the
        // HTML pointing at their URLs.
        Assert.Contains("Lekcja została zaktualizowana.", Save($"<p>Treść</p><img src=\"data:image/png;base64,{Png}\"><img src=\"data:image/png;base64,{Png2}\">"));
        var urls = Images(Document(lesson.Id));
        Assert.Equal(2, urls.Distinct().Count());
        using var http = new HttpClient();
        for (var i = 0; i < 2; i++)
        {
            // Each stored image path holds the module name, then the lesson name, then a file name
            // starting with img.
            Assert.StartsWith($"http://lessons.example/atum_files/{module.Name}/{lesson.Name}/img", urls[i]);
            // The bytes on disk and the bytes served over HTTP both equal the uploaded bytes, in
            // the order the images appeared.
            Assert.Equal(pngs[i], File.ReadAllBytes(SftpFile(urls[i])));
            Assert.Equal(pngs[i], http.GetByteArrayAsync(urls[i]).Result);
        }

        const string Linked = "<p>Bez obrazka</p><img src=\"http://example.org/obraz.png\">";
        Save(Linked);
        // HTML without inline images is stored unchanged.
        Assert.Equal(Linked, Document(lesson.Id));
        // Images the new content no longer uses are deleted from the folder.
        Assert.DoesNotContain(urls, url => File.Exists(SftpFile(url)));
    }

    [Fact]
    public void Convert_lesson_from_docx_and_refuse_other_files()
    {
        var (admin, _, _, lesson) = Fixtures.NewCourse();
        Assert.Contains("name=\"LessonsDocument\"", admin.Page($"/Lesson/ConvertLesson?lessonId={lesson.Id}"));
        (string, string)[] fields = [("Id", lesson.Id.ToString()), ("Name", lesson.Name), ("TimeForLessonInMinutes", "3")];

        var response = admin.Upload("/Lesson/ConvertLesson", "LessonsDocument", "lekcja.docx", Docx("Tekst z pliku"), fields);
        // The Location may be relative, so it is resolved against the post URL and only the path
        // is compared.
        Assert.Equal("/Lesson/GetAllLessons", new Uri(new Uri(Site.Url + "/Lesson/ConvertLesson"), response.Headers.Location!).AbsolutePath);
        // The success message is shown on the lesson list the redirect leads to.
        Assert.Contains("Lekcja została zaktualizowana.", admin.Page("/Lesson/GetAllLessons"));
        Assert.Contains("Tekst z pliku", Document(lesson.Id));
        // The picture inside the docx is saved as an image file that the stored HTML links to.
        Assert.True(File.Exists(SftpFile(Images(Document(lesson.Id))[0])));

        admin.Upload("/Lesson/ConvertLesson", "LessonsDocument", "lekcja.txt", "tekst"u8.ToArray(), fields);
        // A .txt upload is refused, and its message appears on the lesson list.
        Assert.Contains("Nieobsługiwany typ pliku", admin.Page("/Lesson/GetAllLessons"));
        // Lesson id 0 matches no lesson and redirects to a not-found message.
        Assert.Contains("Nie znaleziono lekcji", admin.Follow(admin.Get("/Lesson/ConvertLesson?lessonId=0")));
    }

    [Fact]
    public void Import_from_files_reports_each_file()
    {
        var (admin, _, module, _) = Fixtures.NewCourse();
        Assert.Contains("name=\"Files\"", admin.Page($"/Lesson/ImportFromFiles?moduleId={module.Id}"));
        var name = Site.Unique("Import");

        // The file name without its extension becomes the lesson name, so name + ".docx" creates
        // lesson name.
        string Import() => admin.Upload("/Lesson/ImportFromFiles", "Files", name + ".docx", Docx("Importowany tekst"),
            ("Module.Id", module.Id.ToString())).Content.ReadAsStringAsync().Result;

        Assert.Contains($"<p class=\"success\">Pomyślnie dodano lekcję {name}</p>", Import());
        Assert.Contains("Importowany tekst", (string)Fixtures.Scalar("SELECT LessonsDocument FROM Lessons WHERE Name = @n", ("@n", name)));
        // Importing the same file again is refused, because a lesson with that name exists.
        Assert.Contains($"<p class=\"error\">Lekcja o nazwie {name} już istnieje</p>", Import());
        var bad = admin.Upload("/Lesson/ImportFromFiles", "Files", "zly.txt", "tekst"u8.ToArray(), ("Module.Id", module.Id.ToString()));
        // The failed file is reported by its name without the extension, here zly, together with
        // the reason.
        Assert.Contains("Wystąpił błąd podczas konwertowania lekcji zly: Nieobsługiwany typ pliku", bad.Content.ReadAsStringAsync().Result);
        // The failed file left no lesson behind.
        Assert.Equal(0, Fixtures.Id("SELECT COUNT(*) FROM Lessons WHERE Module_Id = @m AND Name = 'zly'", ("@m", module.Id)));
        var none = admin.Post("/Lesson/ImportFromFiles", null, ("Module.Id", module.Id.ToString()));
        // Posting without files reports that nothing was added.
        Assert.Contains("Nie dodano żadnych plik", none.Content.ReadAsStringAsync().Result);
    }
}
