/*
 * Join entity between Group and Module whose composite primary key is GroupId then ModuleId, set
 * by the two Key attributes with column order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Data.Models
{
    public class GroupModule
    {
            [Key]
            [Column(Order = 1)]
            public int GroupId { get; set; }

            [Key]
            [Column(Order = 2)]
            public int ModuleId { get; set; }

            public Module Module { get; set; }
            public Group Group { get; set; }
    }
}
