/*
 * View and form models for lesson pages, with one namespace per action: adding, converting an
 * uploaded document, displaying, editing, paged listing, a student's view of a module, and
 * importing files. They hold data only, and their attributes decide binding: AllowHtml lets edited
 * lesson HTML through request validation, and Required makes a missing upload fail model
 * validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace Core.ViewModels.Lesson.AddLesson
{
    public class LessonAddLessonViewModel
    {
        public string Name { get; set; }
        /// <summary>
        /// A new lesson starts with 45 minutes unless the form sends another value.
        /// </summary>
        public int TimeForLessonInMinutes { get; set; } = 45;
        /// <summary>
        /// The group names offered; the POST carries the chosen one as the first entry.
        /// </summary>
        public List<string> Groups { get; set; }
        /// <summary>
        /// The options for the module drop-down; ModuleId brings back the chosen option's value as
        /// text.
        /// </summary>
        public List<SelectListItem> Modules { get; set; }
        public string ModuleId { get; set; }
    }

    public class LessonGroupModulesViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Core.ViewModels.Lesson.ConvertLesson
{
    public class LessonConvertLessonViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TimeForLessonInMinutes { get; set; }
        /// <summary>
        /// The uploaded .docx file.
        /// </summary>
        [Required]
        public HttpPostedFileBase LessonsDocument { get; set; }
    }
}

namespace Core.ViewModels.Lesson.DisplayLesson
{
    public class LessonDisplayLessonViewModel
    {
        public int Id { get; set; }
        public string LessonName { get; set; }
        /// <summary>
        /// The stored lesson document, passed whole to the view.
        /// </summary>
        public string LessonDocument { get; set; }
        public int TimeForLessonInMinutes { get; set; }
    }
}

namespace Core.ViewModels.Lesson.EditLesson
{
    public class LessonEditLessonViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TimeForLessonInMinutes { get; set; }
        /// <summary>
        /// The lesson's HTML.
        /// </summary>
        [AllowHtml]
        public string LessonsDocument { get; set; }
    }
}

namespace Core.ViewModels.Lesson.GetAllLessons
{
    public class LessonGetAllLessonsViewModel
    {
        /// <summary>
        /// Paging defaults to page 1 with 15 rows; ModuleId names the module the list belongs to.
        /// </summary>
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int TotalPages { get; set; }
        public int ModuleId { get; set; }
        public List<GetLesson.LessonGetLessonViewModel> Lessons { get; set; }
    }
}

namespace Core.ViewModels.Lesson.GetLesson
{
    public class LessonGetLessonViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TimeForLessonInMinutes { get; set; }
        /// <summary>
        /// The lesson's module as a nested pair of id and name.
        /// </summary>
        public LessonGetLessonModuleViewModel Module { get; set; }
    }

    public class LessonGetLessonModuleViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Core.ViewModels.Lesson.GetStudentLessons
{
    public class LessonGetStudentLessonsViewModel
    {
        public string ModuleName { get; set; }
        public List<LessonGetStudentLessonsLessonViewModel> Lessons { get; set; }
        /// <summary>
        /// Tests sit beside lessons, so one model carries both for a module.
        /// </summary>
        public List<LessonGetStudentLessonsTestViewModel> Tests { get; set; }
    }

    public class LessonGetStudentLessonsLessonViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True for lessons up to the last one confirmed as read.
        /// </summary>
        public bool Done { get; set; }
    }

    public class LessonGetStudentLessonsTestViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Set only once the student has finished the test.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public int? MaxPoints { get; set; }
        /// <summary>
        /// A byte, as in the SolvedTests column, so results range from 0 to 255.
        /// </summary>
        public byte? Result { get; set; }
    }
}

namespace Core.ViewModels.Lesson.ImportFromFiles
{
    public class LessonImportFromFilesViewModel
    {
        public LessonImportFromFilesModuleViewModel Module { get; set; }
        /// <summary>
        /// One posted file per entry; Module names where the imported lessons go.
        /// </summary>
        public HttpPostedFileBase[] Files { get; set; }
    }

    public class LessonImportFromFilesModuleViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
