/*
 * Form and display models for module pages: adding, editing with group membership, paged listing
 * and a student's modules. The GetModule row type is imported at the top, so the listing and the
 * student view reuse one shape of id, name and description.
 */
using System.Collections.Generic;
using Core.ViewModels.Module.GetModule;

namespace Core.ViewModels.Module.AddModule
{
    public class ModuleAddModuleViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The group names offered; the POST carries the chosen one as the first entry.
        /// </summary>
        public List<string> Groups { get; set; }
    }
}

namespace Core.ViewModels.Module.EditModule
{
    public class ModuleEditModuleViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// One entry per group, with Joined telling whether the module belongs to it.
        /// </summary>
        public List<ModuleModuleGroupsViewModel> Groups { get; set; }
    }

    public class ModuleModuleGroupsViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Whether the module is joined to this group.
        /// </summary>
        public bool Joined { get; set; }
    }
}

namespace Core.ViewModels.Module.GetAllModules
{
    public class ModuleGetAllModulesViewModel
    {
        /// <summary>
        /// Paging starts at page 1 with 15 modules per page.
        /// </summary>
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int TotalPages { get; set; }
        public List<ModuleGetModuleViewModel> Modules { get; set; }
    }
}

namespace Core.ViewModels.Module.GetModule
{
    public class ModuleGetModuleViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}

namespace Core.ViewModels.Module.GetStudentModules
{
    public class ModuleGetStudentModulesViewModel
    {
        /// <summary>
        /// The student's group name, shown alongside its modules.
        /// </summary>
        public string GroupName { get; set; }
        public List<ModuleGetModuleViewModel> Modules { get; set; }
    }
}
