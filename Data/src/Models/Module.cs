/*
 * Entity for a module that holds lessons and tests; users and groups reach it through UserModule
 * and GroupModule join rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    public class Module
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [StringLength(128)]
        public string Name { get; set; }
        /// <summary>
        /// Description is optional, unlike Name, and capped at 256 characters.
        /// </summary>
        [StringLength(256)]
        public string Description { get; set; }
        public virtual ICollection<Lesson> Lessons { get; set; }

        public virtual ICollection<UserModule> UserModules { get; set; }

        public virtual ICollection<Test> Tests { get; set; }
        public virtual ICollection<GroupModule> GroupModules { get; set; }
    }
}
