/*
 * Declares lesson operations: sorted, paginated listing across all lessons or within one module,
 * counts for that paging, adding, editing and deleting lessons, converting an uploaded document to
 * HTML, bulk import from files, marking a lesson as read by a student and finding the last lesson
 * a student read in a module.
 */
using Core.Infrastructure.CustomServiceResponses.LessonService;
using Core.Services.Utilities;
using Core.ViewModels.Lesson.EditLesson;
using Core.ViewModels.Lesson.GetAllLessons;
using Core.ViewModels.Lesson.GetStudentLessons;
using Core.ViewModels.Lesson.ImportFromFiles;
using Data.Enums;
using Data.Models;
using System.Collections.Generic;
using System.Web;

namespace Core.Services.Interfaces
{
    public interface ILessonService : IService
    {
        List<Lesson> GetAllLessons(LessonGetAllLessonsViewModel model, AdminGetLessonsSortBy orderBy);
        int GetAllLessonsCount();
        /// <summary>
        /// This overload of the count above is limited to one module, alongside
        /// GetAllModuleLessons.
        /// </summary>
        int GetAllLessonsCount(int moduleId);
        List<string> GetAllGroupNames();
        bool DeleteLesson(int lessonId);
        bool StudentAcceptReadingLesson(string userName, int lessonId);
        /// <summary>
        /// A lesson is tied to a group named by string and to a module given by id, with its length
        /// in minutes as an int.
        /// </summary>
        ServiceResponse AddLesson(string lessonName, string groupName, int minutes, int moduleId);
        List<Module> GetAllModulesForGroup(string groupName);
        Lesson GetLessonById(int lessonId);
        ServiceResponse<string> EditLesson(LessonEditLessonViewModel model);
        ServiceResponse<string> ConvertToHtml(HttpPostedFileBase doc);
        List<Lesson> GetAllModuleLessons(int moduleId, LessonGetAllLessonsViewModel model, AdminGetLessonsSortBy orderBy);
        ServiceResponse<LessonGetStudentLessonsViewModel> GetStudentLessonsViewModel(int moduleId, string name);
        int GetLastReadLessonIdByModuleIdAndUserId(string login, int moduleId);
        ServiceResponse<ImportFromFilesResponse> ImportFromFiles(LessonImportFromFilesViewModel model);
    }
}
