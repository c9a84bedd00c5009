/*
 * View models for student pages: details with a password-reset field, the list row, results and
 * one solved test. Details, results and the solved test carry Data.Models entities directly, so
 * views read entity properties without copying them.
 */
using System.Collections.Generic;
using Data.Models;

namespace Core.ViewModels.Student.Details
{
    public class StudentDetailsViewModel
    {
        public StudentDetailsUserViewModel Student { get; set; }
    }

    public class StudentDetailsUserViewModel
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The new password of the reset form; never filled from the user.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Solved test entities as loaded, not flattened.
        /// </summary>
        public List<Data.Models.SolvedTest> SolvedTests { get; set; }
    }
}

namespace Core.ViewModels.Student.List
{
    public class StudentListViewModel
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}

namespace Core.ViewModels.Student.Result
{
    public class StudentResultViewModel
    {
        public User Student { get; set; }
        public List<StudentResultSolvedTestViewModel> SolvedTestWithDetails { get; set; }
        /// <summary>
        /// Text rather than a number, so the percentage arrives already formatted.
        /// </summary>
        public string TotalPercentageResult { get; set; }
    }

    public class StudentResultSolvedTestViewModel
    {
        public Data.Models.SolvedTest SolvedTest { get; set; }
        /// <summary>
        /// Points and percentage for one test, formatted as text by the caller.
        /// </summary>
        public string PointsEarned { get; set; }
        public string PercentageResult { get; set; }
    }
}

namespace Core.ViewModels.Student.SolvedTest
{
    public class StudentSolvedTestViewModel
    {
        public Data.Models.SolvedTest SolvedTest { get; set; }
        /// <summary>
        /// The answers given, as SolvedQuestion entities.
        /// </summary>
        public IList<SolvedQuestion> SolvedQuestions { get; set; }
    }
}
