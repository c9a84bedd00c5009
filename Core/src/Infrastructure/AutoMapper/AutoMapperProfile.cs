/*
 * Declares the AutoMapper maps in one profile, which AutoMapperModule picks up when it scans the
 * assembly for Profile types and adds to the shared MapperConfiguration. Most maps rely on
 * AutoMapper's default matching of members by name, and many come in both directions so a view
 * model can be filled from an entity and copied back. Seven maps hand the work to ITypeConverter
 * classes instead, which are built through the container when a map runs. A few others add
 * ForMember rules for computed or ignored members.
 */
using AutoMapper;
using Core.Infrastructure.AutoMapper.TypeConverters;
using Core.Services.Utilities.Excel;
using Core.ViewModels.Account.Login;
using Core.ViewModels.Admin;
using Core.ViewModels.Group.AddGroup;
using Core.ViewModels.Group.AddTest;
using Core.ViewModels.Group.AddUsers;
using Core.ViewModels.Group.Details;
using Core.ViewModels.Group.Edit;
using Core.ViewModels.Group.GetGroupProgress;
using Core.ViewModels.Group.List;
using Core.ViewModels.Lesson.AddLesson;
using Core.ViewModels.Lesson.ConvertLesson;
using Core.ViewModels.Lesson.EditLesson;
using Core.ViewModels.Lesson.GetLesson;
using Core.ViewModels.Lesson.GetStudentLessons;
using Core.ViewModels.Lesson.ImportFromFiles;
using Core.ViewModels.Module.EditModule;
using Core.ViewModels.Module.GetModule;
using Core.ViewModels.Question.QuestionEditorRow;
using Core.ViewModels.Student.Details;
using Core.ViewModels.Student.List;
using Core.ViewModels.Test.Add;
using Core.ViewModels.Test.AddGroupsToTest;
using Core.ViewModels.Test.Edit;
using Core.ViewModels.Test.GetAll;
using Core.ViewModels.Test.List;
using Core.ViewModels.Test.Preview;
using Core.ViewModels.Test.Review;
using Core.ViewModels.Test.Solve;
using Data.Models;
using System.Collections.Generic;
using System.Linq;

namespace Core.Infrastructure.AutoMapper
{
    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            // The converter returns an empty view model when the solved test or its Test is
            // missing, so this map accepts null input.
            CreateMap<SolvedTest, AccountLoginSolvedTestViewModel>()
                .ConvertUsing<SolvedTestAccountLoginSolvedTestViewModelTypeConverter>();

            // Turns an imported Excel row into a Question; the converter expects at least four
            // answers and derives CorrectAnswer from the flagged one.
            CreateMap<QuestionExcelModel, Question>()
                .ConvertUsing<QuestionExcelModelQuestionTypeConverter>();

            CreateMap<Group, TestAddGroupsToTestGroupViewModel>();

            CreateMap<Group, GroupListGroupViewModel>();

            CreateMap<GroupAddTestsTestViewModel, Test>();

            CreateMap<Group, GroupDetailsGroupViewModel>();

            CreateMap<User, GroupDetailsUserViewModel>();

            CreateMap<User, GroupAddUsersUserViewModel>();

            CreateMap<Test, GroupAddTestsTestViewModel>();

            CreateMap<Group, GroupEditGroupViewModel>();

            CreateMap<Group, GroupAddGroupViewModel>();

            CreateMap<GroupAddGroupViewModel, Group>();

            CreateMap<GroupListGroupsWithPaginationViewModel, Group>();

            CreateMap<Group, GroupListGroupsWithPaginationViewModel>();

            // Progress in one module for one user. CurrentLessonIndex is the 1-based position of
            // the last read lesson: with lessons of ids 5, 7 and 9 and LastReadLessonId 7, IndexOf
            // gives 1, so the index is 2, and LastLessonIndex is 3, read as lesson 2 of 3. When no
            // lesson has that id, FirstOrDefault yields null, IndexOf returns -1 and the index
            // becomes 0. Both values follow the order in which Module.Lessons enumerates.
            CreateMap<UserModule, GroupGetGroupProgressModuleViewModel>()
                .ForMember(viewModel => viewModel.Id,
                    opt => opt.MapFrom(userModule => userModule.Module.Id))
                .ForMember(viewModel => viewModel.Name,
                    opt => opt.MapFrom(userModule => userModule.Module.Name))
                .ForMember(viewModel => viewModel.CurrentLessonIndex,
                    opt => opt.MapFrom(userModule => userModule.Module.Lessons.ToList()
                        .IndexOf(userModule.Module.Lessons
                            .FirstOrDefault(x =>
                                x.Id == userModule.LastReadLessonId)) + 1))
                .ForMember(viewModel => viewModel.LastLessonIndex,
                    opt => opt.MapFrom(
                        userModule => userModule.Module.Lessons.Count()));

            // Each UserModule goes through the map above, so every module in the result carries
            // its computed lesson indexes.
            CreateMap<User, GroupGetGroupProgressUserViewModel>()
                .ForMember(x => x.Modules,
                    opt => opt.MapFrom(y => y.UserModules));

            CreateMap<Group, GroupGetGroupProgressViewModel>();

            CreateMap<Module, ModuleGetModuleViewModel>();

            CreateMap<ModuleGetModuleViewModel, Module>();

            CreateMap<Module, ModuleEditModuleViewModel>();

            CreateMap<ModuleEditModuleViewModel, Module>();

            CreateMap<Lesson, LessonGetLessonViewModel>();

            CreateMap<LessonGetLessonViewModel, Lesson>();

            CreateMap<Module, LessonGroupModulesViewModel>();

            CreateMap<LessonGroupModulesViewModel, Module>();

            CreateMap<Lesson, LessonEditLessonViewModel>();

            CreateMap<LessonEditLessonViewModel, Lesson>();

            // LessonsDocument is left out of the map, so it stays unset after mapping from a
            // Lesson.
            CreateMap<Lesson, LessonConvertLessonViewModel>()
                .ForMember(x => x.LessonsDocument, opt => opt.Ignore());

            CreateMap<LessonConvertLessonViewModel, LessonEditLessonViewModel>();

            CreateMap<Test, LessonGetStudentLessonsTestViewModel>();

            CreateMap<Lesson, LessonGetStudentLessonsLessonViewModel>();

            CreateMap<Module, LessonImportFromFilesModuleViewModel>();

            CreateMap<Module, LessonGetLessonModuleViewModel>();

            CreateMap<Test, TestListViewModel>();

            CreateMap<Test, TestPreviewTestViewModel>();

            // The converter builds the answer list from Answer1 to Answer4 and flags the correct
            // one, which matching by name could not do.
            CreateMap<Test, TestSolveViewModel>()
                .ConvertUsing<TestTestSolveViewModelTypeConverter>();

            // Maps onto an existing question list: the converter reads the destination's count,
            // updates entries in place by position and returns the list to keep.
            CreateMap<IList<TestSolveQuestionViewModel>, IList<Question>>()
                .ConvertUsing<TestSolveQuestionViewModelQuestionTypeConverter>();

            CreateMap<Test, TestEditTestViewModel>();

            CreateMap<TestEditTestViewModel, Test>();

            CreateMap<Question, TestPreviewQuestionViewModel>();

            CreateMap<Question, TestEditQuestionViewModel>();

            CreateMap<TestEditQuestionViewModel, Question>();

            // Needs a SolvedTest with Result and EndDate set, since the converter reads both with
            // .Value.
            CreateMap<SolvedTest, TestReviewSolvedTestTestViewModel>()
                .ConvertUsing<SolvedTestReviewSolvedTestTypeConverter>();

            CreateMap<SolvedQuestion, TestReviewSolvedTestQuestionViewModel>()
                .ConvertUsing<SolvedQuestionReviewSolvedTestQuestionTypeConverter>();

            CreateMap<TestGetAllTestsViewModel, Test>();

            CreateMap<Test, TestGetAllTestsViewModel>();

            CreateMap<Lesson, TestModuleLessonsViewModel>();

            CreateMap<TestModuleLessonsViewModel, Lesson>();

            CreateMap<Question, QuestionEditorRowQuestionViewModel>();

            CreateMap<QuestionEditorRowQuestionViewModel, Question>();

            CreateMap<User, StudentListViewModel>();

            // Password is not copied from User, so the view model's Password stays unset.
            CreateMap<User, StudentDetailsUserViewModel>()
                .ForMember(x => x.Password, opt => opt.Ignore());

            CreateMap<UserLog, AdminGetUserLogViewModel>();
        }
    }
}
