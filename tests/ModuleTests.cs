/*
 * Drives the module pages of the running site over HTTP and checks the results both in the
 * returned HTML and with SQL queries on the database. Each test builds its own admin session,
 * groups, modules and users, and the names carry unique suffixes. That lets tests assert that
 * something is absent even though every test shares one database. The tests then post the add,
 * edit and delete forms and compare the messages shown after the redirects with the rows that
 * remain.
 */
namespace Tests;

public class ModuleTests
{
    /// <summary>
    /// Counts GroupModules rows linking this module to this group; the tests expect 1 for a linked
    /// module and 0 for an unlinked one.
    /// </summary>
    static int Joined(int module, int group) =>
        Fixtures.Id("SELECT COUNT(*) FROM GroupModules WHERE ModuleId = @m AND GroupId = @g", ("@m", module), ("@g", group));

    /// <summary>
    /// Counts modules carrying exactly this name, so a refused duplicate shows up as the count
    /// staying at 1.
    /// </summary>
    static int Named(string name) => Fixtures.Id("SELECT COUNT(*) FROM Modules WHERE Name = @n", ("@n", name));

    [Fact]
    public void Modules_of_a_group_for_its_student_the_group_page_and_json()
    {
        var sa = Site.Admin();
        var (group, groupId) = Fixtures.Group(sa);
        var (module, moduleId) = Fixtures.Module(sa, group);
        // A module in another group, so the student page and the group page can be shown to leave
        // out modules of groups they do not cover.
        var (foreign, foreignId) = Fixtures.Module(sa, Fixtures.Group(sa).Name);
        var student = Fixtures.Student(sa, group).Login;
        // The student logs in with the login doubling as the password.
        var page = Site.As(student, student).Page("/Module/GetStudentModules");
        Assert.Contains(group, page);
        // The module name must sit right after its own lesson link, which ties the shown name to
        // the right id.
        Assert.Contains($"/Lesson/GetStudentLessons?moduleId={moduleId}\">{module}", page);
        Assert.DoesNotContain(foreign, page);
        // A student registered through Register, not placed in the group, must get the modules
        // page without any lesson link.
        var loner = Site.Unique("student");
        Fixtures.Register(sa, "Student", "", loner);
        Assert.DoesNotContain("GetStudentLessons", Site.As(loner, loner).Page("/Module/GetStudentModules"));

        page = sa.Page($"/Module/GetAllGroupModules?groupId={groupId}");
        Assert.Contains($"EditModule?moduleId={moduleId}\"", page);
        Assert.DoesNotContain($"EditModule?moduleId={foreignId}\"", page);
        // The JSON must match exactly, so a foreign module or an extra field fails the test; the
        // group name is escaped because it is put into a query string.
        Assert.Equal($"[{{\"Id\":{moduleId},\"Name\":\"{module}\"}}]", sa.Page("/Module/GetGroupModules?groupName=" + Uri.EscapeDataString(group)));
    }

    [Fact]
    public void Module_list_is_paged_and_sorted_with_links()
    {
        var sa = Site.Admin();
        var group = Fixtures.Group(sa).Name;
        // Sorts the two new modules by ordinal name and reduces each to its edit link, so m[0]
        // must come first in ascending order and last in descending order.
        var m = new[] { Fixtures.Module(sa, group), Fixtures.Module(sa, group) }.OrderBy(x => x.Name, StringComparer.Ordinal)
            .Select(x => $"EditModule?moduleId={x.Id}\"").ToArray();
        // The huge PageSize puts every module on one page, so both fixtures appear however many
        // modules other tests left behind.
        var asc = sa.Page("/Module/GetAllModules?sortBy=SortByNameAsc&PageSize=100000");
        Fixtures.Before(asc, m[0], m[1]);
        Assert.Contains("/Lesson/ListModuleLessons?moduleId=", asc);
        Fixtures.Before(sa.Page("/Module/GetAllModules?sortBy=SortByNameDesc&PageSize=100000"), m[1], m[0]);
        Fixtures.PageCount(sa, "/Module/GetAllModules?", "SELECT COUNT(*) FROM Modules");
    }

    [Fact]
    public void Add_module_with_or_without_a_group_and_refuse_a_duplicate_in_the_group()
    {
        var sa = Site.Admin();
        var (group, groupId) = Fixtures.Group(sa);
        var (module, moduleId) = Fixtures.Module(sa, group);
        Assert.Equal(1, Joined(moduleId, groupId));
        var loose = Site.Unique("Moduł ");
        // An empty Groups value adds the module without any link, which the join count below
        // confirms.
        Assert.Contains("Dodano nowy moduł " + loose, sa.Follow(sa.Post("/Module/AddModule", null, ("Name", loose), ("Groups", ""))));
        Assert.Equal(0, Fixtures.Id("SELECT COUNT(*) FROM GroupModules gm JOIN Modules m ON m.Id = gm.ModuleId WHERE m.Name = @n", ("@n", loose)));

        // Adding the same name again without a group is refused and still leaves a single row.
        Assert.Contains("Błąd podczas dodawania modułu", sa.Follow(sa.Post("/Module/AddModule", null, ("Name", loose), ("Groups", ""))));
        Assert.Equal(1, Named(loose));

        // The same name in the same group is refused, but in another group it is accepted. No
        // second module is created: Named stays 1 and the original moduleId gains a link to the
        // other group.
        Assert.Contains("Błąd podczas dodawania modułu", sa.Follow(sa.Post("/Module/AddModule", null, ("Name", module), ("Groups", group))));
        var other = Fixtures.Group(sa);
        Assert.Contains("Dodano nowy moduł " + module, sa.Follow(sa.Post("/Module/AddModule", null, ("Name", module), ("Groups", other.Name))));
        Assert.Equal((1, 1), (Named(module), Joined(moduleId, other.Id)));
    }

    [Fact]
    public void Edit_module_joins_and_unjoins_groups_and_refuses_a_taken_name()
    {
        var sa = Site.Admin();
        var (group, groupId) = Fixtures.Group(sa);
        var (other, otherId) = Fixtures.Group(sa);
        // The first module gets edited, and the second module's name serves as a name that is
        // already taken.
        var (id, taken, name) = (Fixtures.Module(sa, group).Id, Fixtures.Module(sa, group).Name, Site.Unique("Moduł "));
        Assert.Contains($"value=\"{other}\"", sa.Page($"/Module/EditModule?moduleId={id}"));

        (string, string)[] Form(string name) => [("Id", $"{id}"), ("Name", name), ("Groups[0].Id", $"{groupId}"),
            ("Groups[0].Joined", "false"), ("Groups[1].Id", $"{otherId}"), ("Groups[1].Joined", "true")];
        Assert.Contains("Moduł został zaktualizowany", sa.Follow(sa.Post("/Module/EditModule", null, Form(name))));
        Assert.Equal((0, 1, 1), (Joined(id, groupId), Joined(id, otherId), Named(name)));
        // Renaming to the taken name is refused, and the earlier name survives unchanged.
        Assert.Contains("Moduł o podanej nazwie już istnieje", sa.Follow(sa.Post("/Module/EditModule", null, Form(taken))));
        Assert.Equal(1, Named(name));
    }

    [Fact]
    public void Delete_module_with_its_lessons_and_tests_and_report_a_failure()
    {
        var c = Fixtures.NewCourse();
        var second = Fixtures.Lesson(c.Admin, c.Group, c.Module.Id);
        var test = Fixtures.Test(c.Admin, c.Module.Id, second.Id, 1);
        var id = $"{c.Module.Id}";
        // This post has no anti-forgery token, so nothing may be deleted, which the count that
        // follows checks.
        c.Admin.Post("/Module/DeleteModule", null, ("moduleId", id));
        Assert.Equal(1, Named(c.Module.Name));
        // With a token taken from the module list, the delete succeeds and also removes both
        // lessons and the test.
        Assert.Contains("Moduł został usunięty", c.Admin.Follow(c.Admin.Post("/Module/DeleteModule", "/Module/GetAllModules", ("moduleId", id))));
        Assert.Equal(0, Named(c.Module.Name));
        Assert.Equal(0, Fixtures.Id("SELECT COUNT(*) FROM Lessons WHERE Id IN (@a, @b)", ("@a", c.Lesson.Id), ("@b", second.Id))
            + Fixtures.Id("SELECT COUNT(*) FROM Tests WHERE Id = @t", ("@t", test.Id)));
        // Deleting the same id a second time reports the error message.
        Assert.Contains("Wystąpił błąd podczas usuwania modułu", c.Admin.Follow(c.Admin.Post("/Module/DeleteModule", "/Module/GetAllModules", ("moduleId", id))));
    }
}
