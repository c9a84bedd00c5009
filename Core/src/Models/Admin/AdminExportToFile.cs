using System;

namespace Core.Models.Admin
{
    /// <summary>
    /// The date range of the log export; ToDate counts as a whole day.
    /// </summary>
    public class AdminExportToFile
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }
}
