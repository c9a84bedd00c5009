using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    /// <summary>
    /// A student's progress in a module: the id of the last lesson confirmed as read (0 for none).
    /// </summary>
    public class UserModule
    {
        public int Id { get; set; }

        public int LastReadLessonId { get; set; }

        [Required]
        public virtual User User { get; set; }

        [Required]
        public virtual Module Module { get; set; }
    }
}
