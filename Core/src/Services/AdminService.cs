/*
 * Serves the admin area: listing and inspecting administrator accounts, giving or removing a group
 * link, resetting passwords, and keeping an activity log. GenerateLog builds each log entry: it
 * looks up the user by login, turns an enum value into readable text with CreateMessageLogs, and
 * stores it through SaveRecord, committing each entry on its own. Stored logs can be read in bulk,
 * searched by keyword, or fetched for a date range and mapped to view models. ExportToCSVFile then
 * streams those view models to the current HTTP response as a CSV download.
 */
using AutoMapper;
using Core.Infrastructure;
using Core.Services.Interfaces;
using Core.ViewModels.Admin;
using Data.Enums;
using Data.Models;
using Data.UnitOfWork;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Core.Services
{
    using Group = Data.Models.Group;
    using User = Data.Models.User;
    public class AdminService : Service, IAdminService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMapper _mapper;

        public AdminService(IUnitOfWork unitOfWork, IMapper mapper)
        {
            _unitOfWork = unitOfWork;
            _mapper = mapper;
        }
        /// <summary>
        /// Archived administrators are left out by the repository query.
        /// </summary>
        public IList<User> List()
        {
            var adminsList = _unitOfWork.UserRepository.GetAdminsNotArchived();

            return adminsList;
        }
        public User DetailsAdmin(int adminId)
        {
            var admin = _unitOfWork.UserRepository.Get(adminId);

            return admin;
        }

        /// <summary>
        /// Access is held as the admin's single Group link, so removing it clears that link
        /// whatever group it points to; groupId is only loaded and passed to Update.
        /// </summary>
        public void DeleteAccessToGroup(int adminId, int groupId)
        {
            var admin = _unitOfWork.UserRepository.Get(adminId);
            var group = _unitOfWork.GroupRepository.Get(groupId);
            admin.Group = null;
            _unitOfWork.UserRepository.Update(admin);
            _unitOfWork.GroupRepository.Update(group);
            _unitOfWork.Commit();
        }

        /// <summary>
        /// Setting Group replaces any group the admin had, since a user holds only one; the admin
        /// id is returned unchanged.
        /// </summary>
        public int AddGroupAccess(int adminId, int groupId)
        {
            var group = _unitOfWork.GroupRepository.Get(groupId);
            var user = _unitOfWork.UserRepository.Get(adminId);
            user.Group = group;
            _unitOfWork.GroupRepository.Update(group);
            _unitOfWork.UserRepository.Update(user);
            _unitOfWork.Commit();
            return adminId;
        }

        /// <summary>
        /// userModel.Password holds the new plain password; any exception while hashing or
        /// committing is reported as false.
        /// </summary>
        public bool ResetUserPassword(User userModel)
        {
            var user = _unitOfWork.UserRepository.Get(userModel.Id);
            if (user == null)
                return false;

            try
            {
                user.Password = PasswordHash.Hash(userModel.Password);
                _unitOfWork.UserRepository.Update(user);
                _unitOfWork.Commit();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public User GetUserById(int userId)
        {
            return _unitOfWork.UserRepository.Get(userId);
        }
        public IList<Group> GetAllGroups()
        {
            return _unitOfWork.GroupRepository.GetAll().ToList();
        }

        #region Logs

        /// <summary>
        /// Each entry gets a new Guid and the server's local time and is committed at once, apart
        /// from other pending work.
        /// </summary>
        private void SaveRecord(User user, string message)
        {
            UserLog userLog = new UserLog()
            {

                Id = Guid.NewGuid(),
                CreateDate = DateTime.Now,
                UserId = user.Id,
                UserLogMessage = message
            };
            _unitOfWork.UserLogsRepository.Add(userLog);
            _unitOfWork.Commit();
        }

        private User FindUser(string userName)
        {
            return _unitOfWork.UserRepository.GetByLogin(userName);
        }

        /// <summary>
        /// Joins the extra items after a leading space with ", " and drops the final separator,
        /// then replaces the underscores in the enum name with spaces. For ["5"] the tail goes from
        /// " 5, " to " 5". An empty list leaves a single space, so Remove(-1) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string CreateMessageLogs(AdminUserLogsMessage userLogMessage, List<string> additionalInfo)
        {
            string additionalMessage = " ";
            foreach (string info in additionalInfo)
            {
                additionalMessage += info + ", ";
            }
            additionalMessage = additionalMessage.Remove(additionalMessage.Length - 2);// usuwa niepotrzebny przecinek na końcu

            return userLogMessage.ToString().Replace("_", " ") + additionalMessage;
        }



        /// <summary>
        /// Message types without a case here store nothing.
        /// </summary>
        void IAdminService.GenerateLog(string userName, AdminUserLogsMessageType messageType, List<string> additionalInfo)
        {
            User user = FindUser(userName);

            switch (messageType)
            {
                case AdminUserLogsMessageType.Login:
                    SaveRecord(user, CreateMessageLogs(AdminUserLogsMessage.Logowanie_do_systemu, additionalInfo));
                    break;
                case AdminUserLogsMessageType.Browse:
                    SaveRecord(user, CreateMessageLogs(AdminUserLogsMessage.Przeglądanie_lekcji_numer, additionalInfo));
                    break;
                case AdminUserLogsMessageType.Statement:
                    SaveRecord(user, CreateMessageLogs(AdminUserLogsMessage.Potwierdzenie_oświadczenia_po_lekcji_numer, additionalInfo));
                    break;
                case AdminUserLogsMessageType.Test:
                    SaveRecord(user, CreateMessageLogs(AdminUserLogsMessage.Przystąpienie_do_testu_po_lekcji_numer, additionalInfo));
                    break;
            }
        }

        /// <summary>
        /// Takes the first takeAmount entries in the order GetAllInOrder returns them.
        /// </summary>
        public IList<UserLog> GetTopUsersLogs(int takeAmount)
        {
            return _unitOfWork.UserLogsRepository.GetAllInOrder().Take(takeAmount).ToList();
        }

        public IList<UserLog> GetUserLogsContainingKeyWord(string searchWord)
        {
            return _unitOfWork.UserLogsRepository.GetAllUsersLogsContainingKeyWords(searchWord).ToList();
        }

        /// <summary>
        /// The byte order mark written first lets spreadsheet programs read the file as UTF-8. The
        /// response is cleared beforehand so nothing buffered earlier goes out with the file. Name
        /// and message fields have their inner quotes doubled, as CSV quoting requires, and End
        /// finishes the request after Flush.
        /// </summary>
        public void ExportToCSVFile(List<AdminGetUserLogViewModel> mapperLogs, string fileName)
        {
            StringWriter writer = new StringWriter();

            //title
            string line = "\"ID ucznia\",\"Imię i nazwisko ucznia\",\"Data\",\"Treść\"";
            writer.WriteLine(line);

            HttpResponse response = HttpContext.Current.Response;
            response.ClearContent();
            response.Clear();
            response.Write('\uFEFF');

            response.AppendHeader("Content-Disposition", "attachment;filename= " + HttpUtility.UrlEncode(fileName, Encoding.UTF8));
            response.ContentType = "text/csv";

            //Zawartość 
            foreach (var user in mapperLogs)
            {
                string data = string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\"", user.UserId, user.UserName?.Replace("\"", "\"\""), user.CreateDate, user.UserLogMessage?.Replace("\"", "\"\""));
                writer.WriteLine(data);
            }
            response.Write(writer.ToString());
            response.Flush();
            response.End();
        }

        public IList<AdminGetUserLogViewModel> GetAllUsersLogsFromRange(DateTime fromDate, DateTime toDate)
        {
            // Moves the end bound to 23:59:59 of its own day so entries from that whole day are
            // included; the start bound is used as given.
            toDate = new System.DateTime(toDate.Year, toDate.Month, toDate.Day, 23, 59, 59);
            var list = _unitOfWork.UserLogsRepository.GetAllUsersLogsFromRange(fromDate, toDate).ToList();

            var mapperLogs = _mapper.Map<List<AdminGetUserLogViewModel>>(list);

            return mapperLogs;
        }

        #endregion
    }
}
