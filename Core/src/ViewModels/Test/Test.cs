/*
 * Form and display models for test pages: adding, editing, finishing, paged listing and
 * previewing. Add and Edit hold a name, a type, the chosen module and preceding lesson, and a list
 * of question editor rows. The edit and preview rows inherit that row unchanged.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Core.ViewModels.Question.QuestionEditorRow;

namespace Core.ViewModels.Test.Add
{
    public class TestAddTestViewModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public List<string> TestsNames { get; set; }
        /// <summary>
        /// Add offers modules as drop-down items, while Edit uses plain strings.
        /// </summary>
        public List<SelectListItem> ModulesNames { get; set; }
        public List<string> GroupNames { get; set; }
        public List<string> LessonsNames { get; set; }
        /// <summary>
        /// Ids of the chosen module and previous lesson, as text.
        /// </summary>
        public string ChosenModule { get; set; }
        public string ChosenLesson { get; set; }
        public List<QuestionEditorRowQuestionViewModel> Questions { get; set; }
    }

    public class TestModuleLessonsViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Core.ViewModels.Test.AddGroupsToTest
{
    public class TestAddGroupsToTestGroupViewModel
    {
    }
}

namespace Core.ViewModels.Test.Edit
{
    public class TestEditTestViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public List<string> TestsNames { get; set; }
        public List<string> GroupNames { get; set; }
        /// <summary>
        /// The POST carries the chosen module id and lesson id as the first entries.
        /// </summary>
        public List<string> ModulesNames { get; set; }
        public List<string> LessonsNames { get; set; }
        /// <summary>
        /// The stored module and previous lesson, offered as the form's defaults.
        /// </summary>
        public int? ModuleId { get; set; }
        public string ModuleName { get; set; }
        /// <summary>
        /// Nullable to match the optional Module_Id and PreviousLessonId columns of Tests, so a
        /// test with neither stored gets nulls here.
        /// </summary>
        public int? PreviousLessonId { get; set; }
        public List<TestEditQuestionViewModel> Questions { get; set; }
    }

    public class TestEditQuestionViewModel : QuestionEditorRowQuestionViewModel
    {
    }
}

namespace Core.ViewModels.Test.Finish
{
    public class TestFinishViewModel
    {
        /// <summary>
        /// Points earned and the number of questions, for the finish page.
        /// </summary>
        public int Points { get; set; }
        public int QuestionsCount { get; set; }
    }
}

namespace Core.ViewModels.Test.GetAll
{
    public class TestGetAllTestsWithPaginationViewModel
    {
        /// <summary>
        /// Defaults to page 1 with 15 tests per page.
        /// </summary>
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int TotalPages { get; set; }
        public IList<TestGetAllTestsViewModel> Tests { get; set; }
    }

    public class TestGetAllTestsViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Module and preceding lesson by name, flattened for the list.
        /// </summary>
        public string ModuleName { get; set; }
        public string PreviousLessonName { get; set; }
    }
}

namespace Core.ViewModels.Test.List
{
    public class TestListViewModel
    {
    }
}

namespace Core.ViewModels.Test.Preview
{
    public class TestPreviewTestViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Question rows in the same shape the editor uses.
        /// </summary>
        public List<TestPreviewQuestionViewModel> Questions { get; set; }
    }

    public class TestPreviewQuestionViewModel : QuestionEditorRowQuestionViewModel
    {
    }
}
