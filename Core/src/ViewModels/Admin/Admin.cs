using System;
using System.Collections.Generic;

namespace Core.ViewModels.Admin
{
    public class AdminGetAllUsersLogsViewModel
    {
        public List<AdminGetUserLogViewModel> UserLogs { get; set; }
        /// <summary>
        /// The search word of the POST; null shows the newest entries.
        /// </summary>
        public string SearchModel { get; set; }
    }

    public class AdminGetUserLogViewModel
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public DateTime CreateDate { get; set; }
        public string UserLogMessage { get; set; }
    }
}
