/*
 * Manages course modules and links them to groups through GroupModule join entities, with each
 * change saved by a commit on the shared unit of work. Edit and create methods return a status and
 * catch every exception, while the read methods let exceptions pass through. Student modules are
 * resolved from the user's group through those same join entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Core.ViewModels.Module.EditModule;
using Core.ViewModels.Module.GetAllModules;
using Data.Enums;
using Data.Models;
using Data.UnitOfWork;

namespace Core.Services
{
    public class ModuleService : Service, IModuleService
    {
        private readonly IUnitOfWork _unitOfWork;

        public ModuleService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        public Module GetModuleById(int moduleId)
        {
            return _unitOfWork.ModuleRepository.Get(moduleId);
        }

        /// <summary>
        /// The name, description and group links are all applied in one commit. Any exception,
        /// including an unknown module id, gives the generic error response.
        /// </summary>
        public ServiceResponse<string> UpdateModule(ModuleEditModuleViewModel viewModel)
        {
            try
            {
                var module = _unitOfWork
                    .ModuleRepository.Get(viewModel.Id);
                var moduleWithSameName = _unitOfWork.ModuleRepository.GetByName(viewModel.Name);
                // The clash check only applies when the name changes. Saving a module under its
                // own current name is allowed.
                if (moduleWithSameName != null && module.Name != viewModel.Name)
                    return new ServiceResponse<string>(ResponseType.Error, "Moduł o podanej nazwie już istnieje. Spróbuj ponownie.");

                module.Name = viewModel.Name;
                module.Description = viewModel.Description;
                // Each posted group is compared with the stored links: joined but unlinked adds a
                // GroupModule, not joined but linked removes it, and any other case leaves the
                // link unchanged.
                foreach (var group in viewModel.Groups)
                {
                    var foundedGroupModule = module.GroupModules
                        .Where(gm => gm.GroupId == group.Id).SingleOrDefault();
                    if (group.Joined)
                    {
                        if (foundedGroupModule == null)
                        {
                            var groupEntity = _unitOfWork.GroupRepository.Get(group.Id);
                            var groupModule = new GroupModule()
                            {
                                Group = groupEntity,
                                Module = module
                            };
                            _unitOfWork.GroupModuleRepository.Add(groupModule);
                        }
                    }
                    else
                    {
                        if (foundedGroupModule != null)
                        {
                            _unitOfWork.GroupModuleRepository.Remove(foundedGroupModule);
                        }
                    }
                }

                _unitOfWork.Commit();

                return new ServiceResponse<string>(ResponseType.Ok, "Moduł został zaktualizowany");
            }
            catch (Exception)
            {
                return  new ServiceResponse<string>(ResponseType.Error, "Wystąpił błąd podczas edycji modułu. Spróbuj ponownie.");
            }
        }

        public List<ModuleModuleGroupsViewModel> GetGroupsForModule(int moduleId)
        {
            List<ModuleModuleGroupsViewModel> groups = new List<ModuleModuleGroupsViewModel>();
            var module = _unitOfWork.ModuleRepository.Get(moduleId);
            // Every group is listed, so the view shows all groups with Joined set for those
            // already linked to the module.
            var groupEntities = _unitOfWork.GroupRepository.GetAll();
            foreach (var group in groupEntities)
            {
                var groupViewModel = new ModuleModuleGroupsViewModel()
                {
                    Id = group.Id,
                    Name = group.Name
                };
                var groupModule = module
                    .GroupModules
                    .Where(gm => gm.GroupId == group.Id)
                    .FirstOrDefault();
                if (groupModule != null)
                {
                    groupViewModel.Joined = true;
                }
                else
                {
                    groupViewModel.Joined = false;
                }

                groups.Add(groupViewModel);
            }

            return groups;
        }


        public bool AddModule(string moduleName, string groupName, string moduleDescription)
        {
            try
            {
                // An unknown group name creates a standalone module. A known group links the
                // module to that group, creating the module if needed.
                var groupExist = _unitOfWork.GroupRepository.GetByName(groupName);

                if (groupExist == null)
                {
                    // Returns false when the module name is already taken, instead of creating a
                    // duplicate.
                    if (_unitOfWork.ModuleRepository.GetByName(moduleName) != null)
                        return false;
                    var module = new Module()
                    {
                        Name = moduleName,
                        Description = moduleDescription
                    };
                    _unitOfWork.ModuleRepository.Add(module);
                    _unitOfWork.Commit();
                    return true;
                }
                else
                {
                    var moduleExist = _unitOfWork.ModuleRepository.GetByName(moduleName);
                    // If the module already exists, only a link is added, and the given
                    // description is ignored. It returns false when the group is already linked.
                    if (moduleExist != null)
                    {
                        var moduleGroupsExist = groupExist.GroupModules
                            .FirstOrDefault(m => m.ModuleId == moduleExist.Id);
                        if(moduleGroupsExist != null)
                            return false;
                        _unitOfWork.GroupModuleRepository.Add(new GroupModule { Group = groupExist, Module = moduleExist });
                        _unitOfWork.Commit();
                        return true;
                    }
                    var newModule = new Module()
                    {
                        Name = moduleName,
                        Description = moduleDescription
                    };
                    // The new module and its link are added together, so a single commit saves
                    // both.
                    newModule.GroupModules = new List<GroupModule>
                    {
                        new GroupModule
                        {
                            Group = groupExist,
                            Module = newModule
                        }
                    };
                    _unitOfWork.ModuleRepository.Add(newModule);
                    _unitOfWork.Commit();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception is reported as false, the same result as a duplicate, so callers
                // cannot tell them apart.
                return false;
            }
        }

        public List<Module> GetAllModules(ModuleGetAllModulesViewModel model,
            AdminGetModulesSortBy orderBy)
        {
            // Paging and sorting are done by the repository, using the page and page size from the
            // view model.
            return _unitOfWork.ModuleRepository.GetAll(orderBy, model.Page
                , model.PageSize).ToList();
        }

        public int GetAllModulesCount()
        {
            return _unitOfWork.ModuleRepository.GetAllCount();
        }

        public List<string> GetAllGroupNames()
        {
            return _unitOfWork.GroupRepository.GetAll().Select(m => m.Name)
                .ToList();
        }

        public bool DeleteModule(int moduleId)
        {
            try
            {
                var module = _unitOfWork.ModuleRepository.Get(moduleId);
                if (module == null) return false;
                // Lessons and tests are removed before the module in the same unit of work, and
                // then one commit saves everything.
                _unitOfWork.LessonRepository.RemoveRange(module.Lessons.ToList());
                _unitOfWork.TestRepository.RemoveRange(module.Tests.ToList());
                _unitOfWork.ModuleRepository.Remove(module);
                _unitOfWork.Commit();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public List<Module> GetStudentModules(string userLogin)
        {
            var user = _unitOfWork.UserRepository.GetByLogin(userLogin);
            // A user with no group gets an empty list. The user must exist, because Group is read
            // without a null check.
            if (user.Group == null) return new List<Module>();
            var group = _unitOfWork.GroupRepository.Get(user.Group.Id);
            // All GroupModule rows are loaded and filtered in memory for this group. Each match is
            // then loaded as a full module.
            var groupModules = _unitOfWork.GroupModuleRepository.GetAll()
                .Where(g => g.GroupId == group.Id).ToList();
            var modules = new List<Module>();
            
            foreach (var groupModule in groupModules)
            {
                var module = _unitOfWork.ModuleRepository.Get(groupModule.ModuleId);
                modules.Add(module);
            }

            return modules;
        }

        public List<Module> GetAllGroupModules(int groupId)
        {
            var modules = new List<Module>();
            var group = _unitOfWork.GroupRepository.Get(groupId);
            // The group is read through its GroupModules navigation, and each module is loaded by
            // id in link order.
            foreach (var groupModule in group.GroupModules)
            {
                var module = _unitOfWork.ModuleRepository.Get(groupModule.ModuleId);
                modules.Add(module);
            }

            return modules;
        }

        public List<Module> GetAllModules()
        {
            return _unitOfWork.ModuleRepository.GetAll().ToList();
        }
    }
}
