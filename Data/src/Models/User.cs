using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    public class User
    {
        public int Id { get; set; }

        [Required]
        [StringLength(128)]
        public string Login { get; set; }

        /// <summary>
        /// Salted PBKDF2 hash of the password (Core.Infrastructure.PasswordHash); older accounts keep an
        /// unsalted MD5 hash as upper-case hex until their password is set again.
        /// </summary>
        public string Password { get; set; }

        [StringLength(128)]
        public string FirstName { get; set; }

        [StringLength(128)]
        public string LastName { get; set; }

        [StringLength(256)]
        public string Email { get; set; }

        /// <summary>
        /// "SuperAdmin", "Admin" or "Student".
        /// </summary>
        [StringLength(32)]
        public string Role { get; set; }

        public bool IsArchived { get; set; }

        /// <summary>
        /// Password reset token; null when no reset is pending.
        /// </summary>
        public string Token { get; set; }

        public virtual Group Group { get; set; }

        public virtual ICollection<SolvedTest> SolvedTests { get; set; }

        public virtual ICollection<SolvedQuestion> SolvedQuestions { get; set; }

        public virtual ICollection<UserModule> UserModules { get; set; }
    }
}
