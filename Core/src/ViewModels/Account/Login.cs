/*
 * Holds one solved test's name, type, earned result and maximum points for display.
 */
namespace Core.ViewModels.Account.Login
{
    public class AccountLoginSolvedTestViewModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Result { get; set; }
        public int MaxPoints { get; set; }
    }
}
