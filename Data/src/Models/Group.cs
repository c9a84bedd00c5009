/*
 * Entity for a named group of users, linked to modules through GroupModule join rows; Name is
 * required, up to 128 characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    public class Group
    {
        public int Id { get; set; }
        [Required]
        [StringLength(128)]
        public string Name { get; set; }

        public virtual ICollection<User> Users { get; set; }

        public virtual ICollection<GroupModule> GroupModules { get; set; }
    }
}
