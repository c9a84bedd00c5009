using System.Collections.Generic;

namespace Core.ViewModels.Account.Register
{
    public class AccountRegisterViewModel
    {
        public Data.Models.User User { get; set; }
        public IList<Data.Models.Group> Groups { get; set; }
        /// <summary>
        /// The group a new student joins; ignored for other roles.
        /// </summary>
        public string GroupName { get; set; }
    }
}
