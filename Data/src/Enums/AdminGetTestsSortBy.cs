/*
 * Lists the two name orders, ascending and descending, for a paged admin test listing, each with a
 * display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Data.Enums
{
    public enum AdminGetTestsSortBy
    {
        [Display(Name = "Nazwa [A-Z]")]
        SortByNameAsc,
        [Display(Name = "Nazwa [Z-A]")]
        SortByNameDesc
    }
}
