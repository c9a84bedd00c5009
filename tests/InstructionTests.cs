/*
 * Checks that an instruction edited by the admin appears on the home page and the Get endpoint for
 * a signed-in student. It also checks that editing is refused to the student and that Get is
 * refused to anyone not signed in. The current text is saved first and written back in finally,
 * because the instruction is shared by the whole site.
 */
namespace Tests;

public class InstructionTests
{
    [Fact]
    public void Edited_instruction_is_shown_on_home_to_everyone()
    {
        var admin = Site.Admin();
        var old = admin.Get("/Instruction/Get").Content.ReadAsStringAsync().Result;
        var text = $"<p>{Site.Unique("Instrukcja ")}</p>";
        try
        {
            Assert.Contains("<textarea name=\"Content\"", admin.Page("/Instruction/Edit"));
            var response = admin.Post("/Instruction/Edit", "/Instruction/Edit", ("Content", text));
            var home = admin.Follow(response);
            Assert.Contains("Edytowano instrukcję", home);
            Assert.Contains(text, home);
            // The edit form shows the HTML-encoded text in its textarea.
            Assert.Contains(System.Net.WebUtility.HtmlEncode(text), admin.Page("/Instruction/Edit"));

            var student = Fixtures.Student(admin, Fixtures.Group(admin).Name);
            var site = Site.As(student.Login, student.Login);
            Assert.Contains(text, site.Page("/Home/Index"));
            // Get returns the stored text exactly, with no page around it.
            Assert.Equal(text, site.Page("/Instruction/Get"));
            Assert.StartsWith("/Account/Login", site.Get("/Instruction/Edit").Headers.Location!.OriginalString);
            // A new Site that has not signed in is sent to the login page.
            Assert.StartsWith("/Account/Login", new Site().Get("/Instruction/Get").Headers.Location!.OriginalString);
        }
        finally
        {
            admin.Post("/Instruction/Edit", "/Instruction/Edit", ("Content", old));
        }
    }
}
