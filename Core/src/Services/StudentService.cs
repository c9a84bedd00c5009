/*
 * Reads and changes student data: filtering by the first letter of the last name, loading solved
 * tests and their answered questions, archiving or deleting a student, and formatting results as
 * percentages or point strings. All data comes through the unit of work's repositories, and
 * changes are saved with Commit or UpdateDatabase.
 */
using Core.Services.Interfaces;
using Data.Models;
using Data.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Services
{
    public class StudentService : Service, IStudentService
    {
        private readonly IUnitOfWork _unitOfWork;
        public StudentService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Compares lower-cased first characters, so "s" and "S" both match "Smith". An empty
        /// letter or an empty last name throws IndexOutOfRangeException.
        /// </summary>
        public IList<User> GetStudentsByLastNameLetter(string letter)
        {
            IList<User> students = new List<User>();
            var allStudents = _unitOfWork.UserRepository.GetStudentsNotArchived();

            foreach (User student in allStudents)
            {
                string lowerLetter = letter.ToLower();
                string lowerLastName = student.LastName.ToLower();
                if (lowerLetter[0].Equals(lowerLastName[0]))
                {
                    students.Add(student);
                }
            }

            return students;
        }


        public IList<User> GetStudentsNotArchived()
        {
            return _unitOfWork.UserRepository.GetStudentsNotArchived();
        }

        public SolvedTest GetSolvedTestById(int solvedTestId)
        {
            return _unitOfWork.SolvedTestRepository.Get(solvedTestId);
        }

        /// <summary>
        /// Answers are kept only when they belong to this test's questions and to the solved test's
        /// own user, so other students' answers are left out.
        /// </summary>
        public IList<SolvedQuestion> GetSolvedQuestionsBySolvedTestId(int solvedTestId)
        {
            SolvedTest solvedTest = _unitOfWork.SolvedTestRepository.Get(solvedTestId);
            var questionsIds = _unitOfWork.QuestionRepository.GetAllByTestId(solvedTest.Test.Id).Select(x => x.Id);
            var solvedQuestions = _unitOfWork
                .SolvedQuestionRepository
                .GetAll()
                .Where(x => x.User.Id == solvedTest.User.Id && questionsIds.Any(y => y == x.Question.Id))
                .ToList();
            return solvedQuestions;
        }

        public User GetUserById(int userId)
        {
            return _unitOfWork.UserRepository.Get(userId);
        }

        /// <summary>
        /// Archiving keeps the row and only sets the flag that queries for non-archived users
        /// filter on.
        /// </summary>
        public void Archive(int userId)
        {
            var user = _unitOfWork.UserRepository.Get(userId);
            user.IsArchived = true;
            _unitOfWork.Commit();
        }

        public User GetUserByLogin(string login)
        {
            return _unitOfWork.UserRepository.GetByLogin(login);
        }

        public IList<Test> GetAllTestsWithQuestions()
        {
            return _unitOfWork.TestRepository.GetAllTestsWithQuestions();
        }

        public IList<SolvedTest> GetSolvedTestsByUserId(int userId)
        {
            return _unitOfWork.SolvedTestRepository.GetByUserId(userId);
        }


        /// <summary>
        /// A null Result counts as zero and gives "0%". Otherwise the ratio is rounded with
        /// Math.Round's default round-half-to-even rule: 7 of 9 gives 77.8, so "78%", while 1 of 8
        /// gives 12.5, so "12%".
        /// </summary>
        public string GetPercentageTestResult(SolvedTest solvedTest)
        {
            string result;
            int score = solvedTest.Result ?? default(int);
            try
            {
                if (Math.Abs(score) < 0.1)
                {
                    result = "0%";
                }
                else
                {
                    result = ((int)Math.Round((score / (float)solvedTest.MaxPoints * 100))).ToString() + '%';
                }
            }
            catch (OverflowException)
            {
                result = "0%";
            }
            return result;
        }

        /// <summary>
        /// Totals under 0.1 are treated as zero possible points and give "0%" instead of a
        /// division; 45 of 60 gives "75%".
        /// </summary>
        public string GetPercentageTotalResult(float allScoredPoints, float allPossiblePointsToGet)
        {
            string result;
            try
            {
                if (Math.Abs(allPossiblePointsToGet) < 0.1)
                {
                    result = "0%";
                }
                else
                {
                    result = ((int)Math.Round((allScoredPoints / allPossiblePointsToGet * 100))).ToString() + '%';

                }
            }
            catch (OverflowException)
            {
                result = "0%";
            }

            return result;
        }


        /// <summary>
        /// A null Result shows as 0, for example "0/10".
        /// </summary>
        public string GetPointsEarned(SolvedTest solvedTest)
        {
            int result = solvedTest.Result ?? default(int);
            string resultString = result.ToString() + '/' + solvedTest.MaxPoints.ToString();
            return resultString;
        }

        /// <summary>
        /// Returns a fixed not-found message when the student is missing, otherwise whatever
        /// message UpdateDatabase returns.
        /// </summary>
        public string Delete(int studentId)
        {
            var student = _unitOfWork.UserRepository.GetWithDetails(studentId);
            if (student == null)
                return "Nie znaleziono użytkownika!";

            _unitOfWork.UserRepository.Remove(student);
            return UpdateDatabase(_unitOfWork);
        }
    }

}
