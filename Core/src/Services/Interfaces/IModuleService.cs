/*
 * Declares module operations: sorted, paginated listing and counting, adding a module to a named
 * group, editing, deleting, and retrieving the modules of a group by id or of a student by login.
 */
using Core.Services.Utilities;
using Core.ViewModels.Module.EditModule;
using Core.ViewModels.Module.GetAllModules;
using Data.Enums;
using Data.Models;
using System.Collections.Generic;

namespace Core.Services.Interfaces
{
    public interface IModuleService : IService
    {
        List<string> GetAllGroupNames();
        Module GetModuleById(int moduleId);
        /// <summary>
        /// Unlike the parameterless overload, this one takes the listing view model and an
        /// AdminGetModulesSortBy for ordering.
        /// </summary>
        List<Module> GetAllModules(ModuleGetAllModulesViewModel model, AdminGetModulesSortBy orderBy);
        int GetAllModulesCount();
        bool DeleteModule(int moduleId);
        bool AddModule(string moduleName, string groupName, string moduleDescription);
        List<Module> GetStudentModules(string userLogin);
        List<ModuleModuleGroupsViewModel> GetGroupsForModule(int moduleId);
        ServiceResponse<string> UpdateModule(ModuleEditModuleViewModel viewModel);
        List<Module> GetAllGroupModules(int groupId);
        List<Module> GetAllModules();
    }
}
