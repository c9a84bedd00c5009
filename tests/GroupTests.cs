/*
 * Tests group management as the seeded admin: adding, deleting and renaming groups, the sorted and
 * paged list, group details and removing members, adding ticked students, and the progress page. A
 * second account registered with the Admin role is used to show what that role is not given. Named
 * counts rows in the database to check what each request really stored or removed.
 */
using System.Net;

namespace Tests;

public class GroupTests
{
    /// <summary>
    /// Counts groups with exactly this name; the backticks quote the table name in the query.
    /// </summary>
    static int Named(string name) => Fixtures.Id("SELECT COUNT(*) FROM `Groups` WHERE Name = @n", ("@n", name));

    [Fact]
    public void Add_and_delete_group_refusing_a_taken_or_unknown_name()
    {
        var sa = Site.Admin();
        var name = Site.Unique("Grupa ");
        Assert.Contains("Dodano nową grupę " + name, sa.Follow(sa.Post("/Group/AddGroup", "/Group/AddGroup", ("Name", name))));
        // Adding the same name again is refused, and only one row exists afterwards.
        Assert.Contains("już istnieje", sa.Follow(sa.Post("/Group/AddGroup", "/Group/AddGroup", ("Name", name))));
        Assert.Equal(1, Named(name));

        // a post without the form's anti-forgery token (from another site) deletes nothing
        Assert.NotEqual(HttpStatusCode.Redirect, sa.Post("/Group/DeleteGroup", null, ("groupName", name)).StatusCode);
        // The rejected post left the group in place.
        Assert.Equal(1, Named(name));
        Assert.Contains("Grupa została pomyślnie usunięta", sa.Follow(sa.Post("/Group/DeleteGroup", "/Group/List", ("groupName", name))));
        Assert.Equal(0, Named(name));
        // Deleting a name that is already gone answers with the error in the response body itself
        // instead of a redirect.
        var error = sa.Post("/Group/DeleteGroup", "/Group/List", ("groupName", name));
        Assert.Contains("Wystąpił błąd podczas usuwania grupy", error.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void Rename_group_and_refuse_another_groups_name()
    {
        var sa = Site.Admin();
        // The two groups give the id to rename and another group's name to clash with.
        var (id, other, name) = (Fixtures.Group(sa).Id, Fixtures.Group(sa).Name, Site.Unique("Nowa "));
        // A successful rename redirects to the list.
        Assert.Equal("/Group/List", sa.Post("/Group/Edit", $"/Group/Edit?groupId={id}", ("Id", $"{id}"), ("Name", name)).Headers.Location!.OriginalString);
        Assert.Equal(1, Named(name));
        var clash = sa.Post("/Group/Edit", $"/Group/Edit?groupId={id}", ("Id", $"{id}"), ("Name", other));
        Assert.Contains("Grupa o tej nazwie już istnieje", sa.Follow(clash));
    }

    [Fact]
    public void List_is_paged_and_sorted_and_an_admin_gets_it_without_the_list()
    {
        var sa = Site.Admin();
        // The names are put in ordinal order and turned into value="…" markers, so Before compares
        // the positions of the exact names on the page.
        var n = new[] { Fixtures.Group(sa).Name, Fixtures.Group(sa).Name }.Order(StringComparer.Ordinal).Select(x => $"value=\"{x}\"").ToArray();
        // PageSize 100000 puts every group on one page, so both names are present whatever other
        // groups exist.
        Fixtures.Before(sa.Page("/Group/List?OrderBy=Nazwa [A-Z]&PageSize=100000"), n[0], n[1]);
        Fixtures.Before(sa.Page("/Group/List?OrderBy=Nazwa [Z-A]&PageSize=100000"), n[1], n[0]);
        // Paging is checked against the total number of group rows.
        Fixtures.PageCount(sa, "/Group/List?", "SELECT COUNT(*) FROM `Groups`");

        var login = Site.Unique("admin");
        // The account gets the Admin role with no group and, as in the other tests, its login as
        // the password.
        Fixtures.Register(sa, "Admin", "", login);
        var admin = Site.As(login, login);
        // An account with only the Admin role gets the list page without its table, but can still
        // open GetAllStudentGroups.
        Assert.DoesNotContain("<table", admin.Page("/Group/List"));
        Assert.Contains("Grupy studentów", admin.Page("/Group/GetAllStudentGroups"));
    }

    [Fact]
    public void Details_show_the_groups_students_and_remove_user_reports_the_outcome()
    {
        var sa = Site.Admin();
        var (group, id) = Fixtures.Group(sa);
        var (login, studentId) = Fixtures.Student(sa, group);
        Assert.Contains(login, sa.Page($"/Group/Details?groupId={id}"));

        // The same fields are posted twice, so the second removal targets a student who is no
        // longer in the group.
        var fields = new[] { ("groupId", $"{id}"), ("studentId", $"{studentId}") };
        var removed = sa.Follow(sa.Post("/Group/RemoveUser", $"/Group/Details?groupId={id}", fields));
        Assert.Contains("Usunięto studenta z grupy", removed);
        Assert.DoesNotContain(login, removed);
        // The second removal finds no student to remove.
        Assert.Contains("Nie znaleziono studenta", sa.Follow(sa.Post("/Group/RemoveUser", "/Group/AddGroup", fields)));
    }

    [Fact]
    public void Add_users_joins_only_ticked_students_and_admin_gets_no_candidates()
    {
        var sa = Site.Admin();
        var (group, id) = Fixtures.Group(sa);
        var other = Fixtures.Group(sa).Name;
        // One student is already a member, and two are in another group; only one of those two is
        // ticked.
        var (member, ticked, unticked) = (Fixtures.Student(sa, group), Fixtures.Student(sa, other), Fixtures.Student(sa, other));
        var page = sa.Page($"/Group/AddUsers?groupId={id}");
        // Candidates appear as hidden Users[n].Id fields. Students outside the group are listed,
        // and the existing member is not.
        Assert.Matches($"Users\\[\\d+\\]\\.Id\" type=\"hidden\" value=\"{ticked.Id}\"", page);
        Assert.DoesNotMatch($"Users\\[\\d+\\]\\.Id\" type=\"hidden\" value=\"{member.Id}\"", page);

        // Only the entry with IsChecked true may join the group.
        sa.Post("/Group/AddUsers", $"/Group/AddUsers?groupId={id}", ("Group.Id", $"{id}"), ("Users[0].Id", $"{ticked.Id}"), ("Users[0].IsChecked", "true"),
            ("Users[1].Id", $"{unticked.Id}"), ("Users[1].IsChecked", "false"));
        // Exactly one of the two students, the ticked one, now has this group.
        Assert.Equal(1, Fixtures.Id("SELECT COUNT(*) FROM Users WHERE Group_Id = @g AND Id IN (@t, @u)", ("@g", id), ("@t", ticked.Id), ("@u", unticked.Id)));

        var login = Site.Unique("admin");
        Fixtures.Register(sa, "Admin", "", login);
        // The Admin role gets a page saying only the SuperAdmin may do this, instead of the
        // candidate list.
        Assert.Contains("Tylko SuperAdmin", Site.As(login, login).Page($"/Group/AddUsers?groupId={id}"));
    }

    [Fact]
    public void Group_progress_shows_the_last_confirmed_lesson_per_module_sorted_by_last_name()
    {
        var sa = Site.Admin();
        var (group, id) = Fixtures.Group(sa);
        var (module, moduleId) = Fixtures.Module(sa, group);
        var lessons = Enumerable.Range(0, 3).Select(_ => Fixtures.Lesson(sa, group, moduleId).Id).ToList();
        var zet = Fixtures.Student(sa, group, "Zieliński").Login;
        Fixtures.Student(sa, group, "Adamski");
        // Zieliński confirms only the second of three lessons.
        Site.As(zet, zet).Post("/Lesson/AcceptLesson", null, ("lessonId", $"{lessons[1]}"));

        var page = sa.Page($"/Group/GetGroupProgress?groupId={id}");
        // Adamski is listed before Zieliński, sorted by last name even though he was created
        // later.
        Fixtures.Before(page, "Adamski", "Zieliński");
        // The last confirmed lesson is the second of three, so the page shows its position, 2 / 3,
        // not the count of confirmed lessons, which is 1.
        Assert.Contains($"{module}: 2 / 3", page);
        // An unknown group id redirects to a page that reports the group was not found.
        Assert.Contains("Nie znaleziono grupy", sa.Follow(sa.Get("/Group/GetGroupProgress?groupId=-1")));
    }
}
