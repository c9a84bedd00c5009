/*
 * Imports students and quiz tests from uploaded Excel sheets and exports student test results as a
 * legacy .xls workbook. User import runs in two steps: GetUsersFromExcel turns sheet rows into
 * UserExcelModel objects, then RegisterFromExcel checks each one and saves them all in a single
 * commit, or saves none. Test import goes through ConvertExcelToTestExcelModel, which groups
 * question rows into tests and records errors per row. The private SaveTestFromExcel then combines
 * those errors with database checks and writes only when there are no errors at all. All database
 * access goes through the shared unit of work, and the final commit uses UpdateDatabase from the
 * Service base class.
 */
using AutoMapper;
using Core.Infrastructure;
using Core.Services.Interfaces;
using Core.Services.Utilities.Excel;
using Core.Services.Utilities.Excel.User;
using Core.ViewModels.Excel.RegisterUsers;
using Data.Models;
using Data.UnitOfWork;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Core.Services
{
    public class ExcelService : Service, IExcelService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMapper _mapper;

        public ExcelService(IUnitOfWork unitOfWork, IMapper mapper)
        {
            _unitOfWork = unitOfWork;
            _mapper = mapper;
        }

        /// <summary>
        /// Registers users based on given List of users models
        /// </summary>
        /// <param name="users"></param>
        /// <returns>Informations about users registered in table</returns>
        public List<ExcelRegisterUsersViewModel> RegisterFromExcel(List<UserExcelModel> users)
        {
            // Holds one result per input row, in input order, whether or not the row was accepted.
            var userVmList = new List<ExcelRegisterUsersViewModel>();
            // Holds only the accepted rows, in the same order they appear in userVmList. The
            // rollback branch below depends on this.
            var dbUsers = new List<User>();
            foreach (var user in users)
            {
                // A row passes when ValidateData accepts it and no earlier row in the same file
                // uses the same login. For example, if two rows both use "abc", the first passes
                // and the second fails, even though neither login is in the database yet.
                userVmList.Add(ValidateData(user) && dbUsers.All(x => x.Login != user.Login) ?
                    new ExcelRegisterUsersViewModel
                    {
                        Succeded = true,
                        Notfification = $"Zarejestrowano: {user.Login}, Użytkownik: {user.FirstName} {user.LastName}"
                    } :
                    new ExcelRegisterUsersViewModel
                    {
                        Succeded = false,
                        Notfification = $"Login zajęty: {user.Login}, Użytkownik: {user.FirstName} {user.LastName}"
                    });

                // Rejected rows get no entity, so dbUsers stays shorter than userVmList whenever a
                // row fails.
                if (!userVmList.Last().Succeded) continue;

                var newUser = CreateNewUser(user);

                // The group is looked up by name. An unknown or empty group name is not an error:
                // the user is simply saved without a group.
                var group = _unitOfWork.GroupRepository.GetByName(user.Group);
                if (group != null)
                {
                    newUser.Group = group;
                }

                dbUsers.Add(newUser);
            }

            // Registration is all or nothing. One failed row means no user from the file is added
            // or committed.
            if (userVmList.All(x => x.Succeded))
            {
                _unitOfWork.UserRepository.AddRange(dbUsers);
                _unitOfWork.Commit();
            }
            else
            {
                // Nothing is saved, so the rows that passed are reported as not registered too.
                var notSaved = userVmList.Where(x => x.Succeded).ToList();
                // The k-th successful view model and dbUsers[k] refer to the same row, because
                // each successful row adds exactly one entity. For example, if rows 1 and 3 pass
                // and row 2 fails, notSaved[0] and dbUsers[0] both belong to row 1, and
                // notSaved[1] and dbUsers[1] both belong to row 3.
                for (int i = 0; i < notSaved.Count; i++)
                {
                    notSaved[i].Succeded = false;
                    notSaved[i].Notfification = $"Nie zarejestrowano (błąd w innym wierszu): {dbUsers[i].Login}, Użytkownik: {dbUsers[i].FirstName} {dbUsers[i].LastName}";
                }
            }

            return userVmList;
        }

        /// <summary>
        /// Checks if excel correctly matches user model
        /// </summary>
        /// <param name="fileToImport"></param>
        /// <param name="package"></param>
        /// <returns>List of User excel models</returns>
        public List<UserExcelModel> GetUsersFromExcel(HttpPostedFileBase fileToImport, ExcelPackage package)
        {
            var usersList = new List<UserExcelModel>();
            // Row 1 is treated as a header, so reading starts at row 2 and continues to the last
            // row of the used range.
            var worksheet = package.Workbook.Worksheets[1];
            var noOfRow = worksheet.Dimension.Rows;

            for (int row = 2; row <= noOfRow; row++)
            {
                // Columns 2 to 7 map to first name, last name, login, password, group and email.
                // Column 1 is never read. An empty cell becomes null, not an empty string.
                var user = new UserExcelModel
                {
                    FirstName = worksheet.Cells[row, 2].Value?.ToString(),
                    LastName = worksheet.Cells[row, 3].Value?.ToString(),
                    Login = worksheet.Cells[row, 4].Value?.ToString(),
                    Password = worksheet.Cells[row, 5].Value?.ToString(),
                    Group = worksheet.Cells[row, 6].Value?.ToString(),
                    Email = worksheet.Cells[row, 7].Value?.ToString()
                };

                // A row missing a first or last name is dropped silently. It produces no model and
                // no error message.
                if (user.FirstName != null && user.LastName != null)
                {
                    usersList.Add(user);
                }
            }

            return usersList;
        }

        /// <summary>
        /// Converts string to date,
        /// Checks if it has correct date,
        /// Doesn't allow years outside 2000-2050
        /// </summary>
        /// <param name="date"></param>
        /// <returns>
        /// DateTime of test
        /// or
        /// DateTime.MinValue</returns>
        public DateTime CheckCorrectnessOfDate(string date)
        {
            DateTime testStartDate;
            try
            {
                // The format needs two-digit day and month, a four-digit year and 24-hour time, so
                // "05/03/2024 14:30" parses and "5/3/2024 14:30" does not. Passing a null provider
                // means the current culture, which also supplies the '/' date separator.
                testStartDate = DateTime.ParseExact(date, "dd/MM/yyyy HH:mm", null);
                // Throwing here sends dates that parse but fall outside the year range into the
                // same catch as text that does not parse. For example, "01/01/1999 10:00" returns
                // DateTime.MinValue.
                if (testStartDate.Year < 2000 || testStartDate.Year > 2050) throw new FormatException();
            }
            catch (Exception)
            {
                // DateTime.MinValue is the only failure signal. This includes a null input, which
                // also ends up here.
                return DateTime.MinValue;
            }

            return testStartDate;
        }

        /// <summary>
        /// Gets group entity by given id
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>group entity</returns>
        public Group GetGroupById(int groupId)
        {
            return _unitOfWork.GroupRepository.Get(groupId);
        }

        /// <summary>
        /// Saves tests based on given file
        /// </summary>
        /// <param name="fileToImport"></param>
        /// <param name="addToExisting"></param>
        /// <returns>List of string - error messages or empty</returns>
        public IList<string> SaveTestFromExcel(HttpPostedFileBase fileToImport, bool addToExisting)
        {
            // Null comes back when no file was given or the file name does not contain ".xlsx".
            var testExcelList = ConvertExcelToTestExcelModel(fileToImport);
            if (testExcelList == null)
            {
                return new List<string> { "Błąd podczas konwertowania danych jednego z testów!" };
            }
            foreach (var testExcel in testExcelList)
            {
                if (testExcel == null)
                {
                    var errorsList = new List<string>();
                    errorsList.Add("Błąd podczas konwertowania danych jednego z testów!");
                    return errorsList;
                }
            }
            // Only input that converted fully reaches the private overload, which validates
            // against the database and saves.
            return SaveTestFromExcel(testExcelList, addToExisting);
        }

        /// <summary>
        /// Creates workbook with results of tests of students, one row per student
        /// </summary>
        /// <param name="allTests">true - all tests, false - only tests solved by any student</param>
        /// <returns>xls workbook
        /// or
        /// null if error occurred</returns>
        public HSSFWorkbook GetTestsResultsWorkbook(bool allTests)
        {
            try
            {
                // Only students who are not archived are included, sorted by last name. Their list
                // position sets the data row and the "Lp." number.
                var students = _unitOfWork.UserRepository.GetStudentsNotArchived().OrderBy(x => x.LastName).ToList();
                // Solved tests are loaded once per student, and the filtering below works on this
                // in-memory list.
                var solvedTests = students.SelectMany(x => _unitOfWork.SolvedTestRepository.GetSolvedByUserId(x.Id)).ToList();
                // If allTests is false, only tests that at least one listed student has solved get
                // columns.
                var tests = _unitOfWork.TestRepository.GetAll()
                    .Where(t => allTests || solvedTests.Any(x => x.Test.Id == t.Id)).ToList();

                var workbook = new HSSFWorkbook();
                var sheet = workbook.CreateSheet("Wyniki");
                var headerStyle = (HSSFCellStyle)workbook.CreateCellStyle();
                var headerFont = workbook.CreateFont();
                headerFont.Boldweight = (short)FontBoldWeight.Bold;
                headerStyle.SetFont(headerFont);

                var firstRow = sheet.CreateRow(0);
                var studentHeaders = new[] { "Lp.", "Imię", "Nazwisko", "Grupa" };
                for (int i = 0; i < studentHeaders.Length; i++)
                {
                    var cell = firstRow.CreateCell(i);
                    cell.SetCellValue(studentHeaders[i]);
                    cell.CellStyle = headerStyle;
                }
                for (int i = 0; i < tests.Count; i++)
                    SetTestNameHeaders(firstRow, i, headerStyle, tests);

                for (int row = 0; row < students.Count; row++)
                {
                    var student = students[row];
                    // Sheet row 0 is the header, so student n (counting from 0) goes in row n + 1
                    // and gets "Lp." n + 1.
                    var studentRow = sheet.CreateRow(row + 1);
                    studentRow.CreateCell(0).SetCellValue(row + 1);
                    studentRow.CreateCell(1).SetCellValue(student.FirstName);
                    studentRow.CreateCell(2).SetCellValue(student.LastName);
                    // A student without a group gets a null group name.
                    studentRow.CreateCell(3).SetCellValue(student.Group?.Name);

                    for (int i = 0; i < tests.Count; i++)
                    {
                        // If the same user has several results for one test, only the first in
                        // solvedTests is shown.
                        var solvedTest = solvedTests.FirstOrDefault(x => x.User.Id == student.Id && x.Test.Id == tests[i].Id);
                        // Tests the student has not solved leave both of that test's cells
                        // uncreated, so they appear blank.
                        if (solvedTest == null) continue;
                        // Each test takes two columns, starting at column 4. Test index 2 uses
                        // column 8 for "Result/MaxPoints", such as "7/10", and column 9 for the
                        // end date, matching the headers from SetTestNameHeaders.
                        studentRow.CreateCell(4 + 2 * i).SetCellValue($"{solvedTest.Result}/{solvedTest.MaxPoints}");
                        studentRow.CreateCell(5 + 2 * i).SetCellValue(solvedTest.EndDate?.ToString("yyyy-MM-dd HH:mm"));
                    }
                }

                return workbook;
            }
            catch (Exception)
            {
                // Any failure while reading data or building the sheet gives null instead of a
                // partial workbook.
                return null;
            }
        }

        /// <summary>
        /// Creates user entity
        /// </summary>
        /// <param name="user"></param>
        /// <returns>new user entity</returns>
        private User CreateNewUser(UserExcelModel user)
        {
            // Every imported account gets the "Student" role, and no group is set here.
            // RegisterFromExcel assigns the group afterwards.
            var newUser = new User
            {
                Login = user.Login,
                Password = GetHashedPassword(user.Password),
                FirstName = user.FirstName,
                LastName = user.LastName,
                Email = user.Email,
                Role = "Student"
            };
            return newUser;
        }

        /// <summary>
        /// Validates if user login doesn't exist in table
        /// </summary>
        /// <param name="user"></param>
        /// <returns>true - user doesn't exist
        /// or
        /// false - given user login exists in database</returns>
        private bool ValidateData(UserExcelModel user)
        {
            // The database lookup runs before the blank-field checks, so it also happens for rows
            // that are rejected for a blank login.
            var existingUser = _unitOfWork.UserRepository.GetByLogin(user.Login);

            // Rows with a blank login, password or email are rejected. First and last name are
            // already filtered out by GetUsersFromExcel.
            if (string.IsNullOrWhiteSpace(user.Login)
                || string.IsNullOrWhiteSpace(user.Password)
                || string.IsNullOrWhiteSpace(user.Email))
            {
                return false;
            }

            if (existingUser != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates salted PBKDF2 hashed password
        /// </summary>
        /// <param name="password"></param>
        /// <returns>hashed password</returns>
        private string GetHashedPassword(string password)
        {
            // PasswordHash.Hash produces the value stored in User.Password, so the plain password
            // from the sheet is never saved.
            return PasswordHash.Hash(password);
        }

        /// <summary>
        /// Sets test name headers for tests
        /// </summary>
        /// <param name="firstRow"></param>
        /// <param name="i"></param>
        /// <param name="headerStyle"></param>
        /// <param name="tests"></param>
        private void SetTestNameHeaders(IRow firstRow, int i,
            HSSFCellStyle headerStyle, IList<Test> tests)
        {
            // Test i gets the header pair at columns 4 + 2i and 5 + 2i. For example, test 0 uses
            // columns 4 and 5, and test 1 uses columns 6 and 7, matching the data cells written
            // per student.
            var cell1 = (HSSFCell)firstRow.CreateCell(4 + 2 * (i));
            var cell2 = (HSSFCell)firstRow.CreateCell(5 + 2 * (i));
            cell1.SetCellValue(tests[i].Name);
            cell2.SetCellValue("Data");
            cell1.CellStyle = headerStyle;
            cell2.CellStyle = headerStyle;
        }

        /// <summary>
        /// Validates test import data from excel
        /// </summary>
        /// <param name="test"></param>
        /// <param name="addToExisting"></param>
        /// <returns>List of error messages</returns>
        private List<string> ValidateData(TestExcelModel test, bool addToExisting)
        {
            var errorList = new List<string>();

            // A test with a missing name, module or previous lesson skips the database checks
            // here. Its conversion errors already record the missing cell.
            if (test.Name != null && test.ModuleName != null && test.PreviousLecture != null)
            {
                var lessonExist = _unitOfWork.LessonRepository.GetByName(test.PreviousLecture);
                // The first check only asks whether a lesson with this name exists anywhere.
                // Whether it belongs to the module is checked later.
                if(lessonExist.Count == 0)
                    errorList.Add($"Lekcji \"{test.PreviousLecture}\" nie istnieje!");
                var moduleExist = _unitOfWork.ModuleRepository.GetByName(test.ModuleName);
                if(moduleExist == null)
                    errorList.Add($"Modół \"{test.ModuleName}\" nie istnieje!");

                // Returning early here means moduleExist is known to be non-null when its Id is
                // read below.
                if(errorList.Count != 0)
                    return errorList;

                var moduleId = moduleExist.Id;

                var previousLessonId =  _unitOfWork.LessonRepository.GetByNameAndModuleId(test.PreviousLecture, moduleId)?.Id;
                if (previousLessonId == null)
                    errorList.Add($"Lekcji \"{test.PreviousLecture}\" nie ma w module \"{test.ModuleName}\"!");
                // SingleOrDefault throws if more than one test matches the name, module and
                // previous lesson.
                var scheduledTest = _unitOfWork.TestRepository.GetTestsByName(test.Name).SingleOrDefault(t=>t.Module == moduleExist && t.PreviousLessonId == previousLessonId);
                // An existing test is an error only when the caller did not ask to append
                // questions to existing tests.
                if ( scheduledTest != null && !addToExisting)
                {
                        errorList.Add($"Taki test: \"{test.Name}\" po lekcji: \"{test.PreviousLecture}\" dla modułu: \"{test.ModuleName}\" już istnieje!");
                }
                
            }

            return errorList;
        }

        /// <summary>
        /// Converts excel to TestExcelModel
        /// </summary>
        /// <param name="fileToImport"></param>
        /// <returns>List of TestExcelModels</returns>
        private IList<TestExcelModel> ConvertExcelToTestExcelModel(HttpPostedFileBase fileToImport)
        {
            if (fileToImport != null)
            {
                // The name only needs to contain ".xlsx" somewhere. Other files give null, which
                // the public SaveTestFromExcel reports as a conversion error.
                if (fileToImport.FileName.Contains(".xlsx"))
                {
                    using (var package = new ExcelPackage(fileToImport.InputStream))
                    {
                        ExcelWorksheet worksheet = package.Workbook.Worksheets[1];

                        int noOfRows = worksheet.Dimension.Rows;
                        var tests = new List<TestExcelModel>();

                        // Row 1 is the header. Each later row holds one question: test name,
                        // previous lesson, module, question text, four answers and the correct
                        // answer number.
                        for (int row = 2; row <= noOfRows; row++)
                        {
                            // Each check below overwrites errorMessage, so a row keeps at most one
                            // message: the last failing check in code order.
                            var errorMessage = string.Empty;
                            int emptyCellCount = 0;
                            // Columns 1 to 9 are counted, so nine empty cells means a fully blank
                            // row.
                            for (int i = 1; i < 10; i++)
                                if (worksheet.Cells[row, i].Value == null)
                                    emptyCellCount++;

                            // The first fully blank row ends the import. Rows after it are never
                            // read, even if they hold data.
                            if (emptyCellCount == 9) { break; }

                            List<AnswerExcelModel> answers = new List<AnswerExcelModel>();

                            #region ReadAnswers
                            // Answers come from columns 5 to 8 in order, all starting as
                            // incorrect. A missing answer is still added with a null value, which
                            // keeps the position numbers fixed.
                            for (int column = 5; column <= 8; column++)
                            {

                                if (worksheet.Cells[row, column].Value == null)
                                {
                                    errorMessage = $"Brak pytania w rzędzie {row}, kolumna {column}";
                                }
                                var answerModel = new AnswerExcelModel
                                {
                                    Value = worksheet.Cells[row, column].Value?.ToString(),
                                    IsCorrect = false
                                };


                                answers.Add(answerModel);
                            }

                            bool success = false;
                            // This stays -1 when column 9 is empty. A failed TryParse sets it to
                            // 0. Neither value is in range, so no answer is marked correct.
                            short correctAnswerPosition = -1;

                            if (worksheet.Cells[row, 9].Value == null)
                            {
                                errorMessage = $"Brak poprawnej odpowiedzi w rzędzie {row}, kolumna 9";
                            }
                            else
                            {
                                success = Int16.TryParse(worksheet.Cells[row, 9].Value.ToString(), out correctAnswerPosition);
                                if (!success)
                                {
                                    errorMessage = $"Błąd podczas ustawiania poprawnej odpowiedzi. Sprawdź czy 'Poprawna odpowiedź' w rzędzie {row}, jest liczbą całkowitą z przedziału 1-4";
                                }
                            }



                            // Column 9 holds a 1-based position. For example, 3 marks answers[2]
                            // as correct. A number that parses but is out of range, such as 5,
                            // falls into the else branch and records an error.
                            if (correctAnswerPosition >= 1 && correctAnswerPosition <= answers.Count)
                                answers[correctAnswerPosition - 1].IsCorrect = true;
                            else if (success)
                                errorMessage = $"Błąd podczas ustawiania poprawnej odpowiedzi. Sprawdź czy 'Poprawna odpowiedź' w rzędzie {row}, jest liczbą całkowitą z przedziału 1-4";
                            #endregion

                            #region ReadQuestion
                            if (worksheet.Cells[row, 4].Value == null)
                            {
                                errorMessage = $"Brak treści pytania rzędzie {row}, kolumna 4";
                            }

                            var questionModel = new QuestionExcelModel
                            {
                                QuestionContent = worksheet.Cells[row, 4].Value?.ToString(),
                                Answers = answers
                            };
                            #endregion

                            #region TestInfo

                            if (worksheet.Cells[row, 1].Value == null)
                            {
                                errorMessage = $"Brak nazwy testu w rzędzie {row}, kolumna 1";
                            }

                            if (worksheet.Cells[row, 2].Value == null)
                            {
                                errorMessage = $"Brak nazwy poprzedzającej lekcji w rzędzie {row}, kolumna 2";
                            }

                            if (worksheet.Cells[row, 3].Value == null)
                            {
                                errorMessage = $"Brak nazwy modułu w rzędzie {row}, kolumna 3";
                            }

                            // Rows with the same test name, previous lesson and module become one
                            // test, and each row adds one question to it, whether or not the rows
                            // are next to each other.
                            var existingTest = tests.FirstOrDefault(t =>
                                t.Name == worksheet.Cells[row, 1].Value?.ToString() &&
                                t.PreviousLecture == worksheet.Cells[row, 2].Value?.ToString() &&
                                t.ModuleName == worksheet.Cells[row, 3].Value?.ToString()
                                );

                            if (existingTest != null)
                            {
                                existingTest.Questions.Add(questionModel);
                                // Row errors are stored on the test they belong to and are only
                                // acted on later, in the private SaveTestFromExcel.
                                if (errorMessage != string.Empty)
                                    existingTest.ErrorList.Add(errorMessage);
                            }
                            else
                            {
                                tests.Add(new TestExcelModel
                                {
                                    Name = worksheet.Cells[row, 1].Value?.ToString(),
                                    PreviousLecture = worksheet.Cells[row, 2].Value?.ToString(),
                                    ModuleName = worksheet.Cells[row, 3].Value?.ToString(),
                                    Questions = new List<QuestionExcelModel>(),
                                    ErrorList = new List<string>()
                                });
                                tests[tests.Count - 1].Questions.Add(questionModel);
                                if (errorMessage != string.Empty)
                                    tests[tests.Count - 1].ErrorList.Add(errorMessage);
                            }
                            #endregion
                        }

                        return tests;
                    }
                }
            }

            // Null covers both a missing file and a name without ".xlsx".
            return null;
        }

        /// <summary>
        /// Saves data based on list of test excel models
        /// </summary>
        /// <param name="testExcelList"></param>
        /// <param name="addToExisting"></param>
        /// <returns>list of error messages or empty list if success</returns>
        private List<string> SaveTestFromExcel(IList<TestExcelModel> testExcelList, bool addToExisting)
        {
            var errorList = new List<string>();
            List<string> messages;
            // All tests are checked before anything is written, so errors from every test are
            // reported together.
            foreach (var test in testExcelList)
            {
                messages = ValidateData(test, addToExisting);
                foreach (var mes in messages) errorList.Add(mes);
                foreach (var s in test.ErrorList) errorList.Add(s);
            }

            // One error anywhere rejects the whole file, and nothing is added to the unit of work.
            if (errorList.Count != 0)
            {
                errorList.Add("Testy nie zostały dodane");
                return errorList;
            }

            foreach (var testExcelModel in testExcelList)
            {
                var newTest = new Test
                {
                    Name = testExcelModel.Name,
                    Type = testExcelModel.Type
                };

                // This replaces the Type copied from the model, so every imported test is saved as
                // "quiz".
                newTest.Type = "quiz";

                var module = _unitOfWork.ModuleRepository.GetByName(testExcelModel.ModuleName);
                if (module == null) errorList.Add("Nie znaleziono modułu");

                newTest.Module = module;

                var lessons = _unitOfWork.LessonRepository.GetByName(testExcelModel.PreviousLecture);
                // The lesson must share the resolved module instance, which matches the module
                // check in ValidateData.
                var foundedLesson = lessons.FirstOrDefault(p => p.Module == module);
                if (foundedLesson == null) errorList.Add("Nie znaleziono lekcji");

                newTest.PreviousLessonId = foundedLesson.Id;

                // This finds an earlier test with the same name, module and previous lesson, to
                // decide whether to append or create.
                var previouslyScheduledTest = _unitOfWork.TestRepository.GetTestsByName(newTest.Name)
                    .FirstOrDefault(t => t.Module == module && t.PreviousLessonId == foundedLesson.Id);
                
                
                // When appending, the questions are mapped with AutoMapper and added to the
                // existing test, and newTest is dropped.
                if (addToExisting && previouslyScheduledTest != null)
                {
                    foreach (var question in testExcelModel.Questions)
                    {
                        previouslyScheduledTest.Questions.Add(_mapper.Map<QuestionExcelModel, Question>(question));
                    }
                }
                else
                {
                    var questions = new List<Question>();
                    foreach (var question in testExcelModel.Questions)
                    {
                        questions.Add(_mapper.Map<QuestionExcelModel, Question>(question));
                    }

                    newTest.Questions = questions;
                    // A new test is only added to the unit of work here. Nothing is saved until
                    // the commit below.
                    _unitOfWork.TestRepository.Add(newTest);
                }
            }
            // The last entry is always UpdateDatabase's result: String.Empty when the commit
            // works, otherwise its error message.
            errorList.Add(UpdateDatabase(_unitOfWork));
            return errorList;
        }
    }
}
