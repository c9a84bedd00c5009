using System;
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    /// <summary>
    /// One row of the activity log. UserId is the acting user's id, without a navigation property.
    /// </summary>
    public class UserLog
    {
        [Key]
        public Guid Id { get; set; }

        public DateTime CreateDate { get; set; }

        public int UserId { get; set; }

        public string UserLogMessage { get; set; }
    }
}
