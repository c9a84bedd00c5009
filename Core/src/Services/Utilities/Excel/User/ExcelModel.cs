/*
 * Declares two data holders in separate namespaces. UserExcelModel carries the string fields of
 * one user row, and ExcelRegisterUsersViewModel pairs a success flag with a notification text.
 */
namespace Core.Services.Utilities.Excel.User
{
    public class UserExcelModel
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
        public string Group { get; set; }
    }
}

namespace Core.ViewModels.Excel.RegisterUsers
{
    public class ExcelRegisterUsersViewModel
    {
        public bool Succeded { get; set; }
        public string Notfification { get; set; }
    }
}
