/*
 * Declares administrator operations: listing users, granting and revoking an admin's access to
 * groups, resetting user passwords, and recording, searching, date-range querying and CSV
 * exporting of user activity logs.
 */
using Core.ViewModels.Admin;
using Data.Enums;
using Data.Models;
using OfficeOpenXml;
using System;
using System.Collections.Generic;

namespace Core.Services.Interfaces
{
    public interface IAdminService : IService
    {
        IList<User> List();
        User DetailsAdmin(int adminId);
        void DeleteAccessToGroup(int adminId, int groupId);
        int AddGroupAccess(int adminId, int groupId);
        bool ResetUserPassword(User user);
        User GetUserById(int userId);
        IList<Group> GetAllGroups();
        /// <summary>
        /// The kind of entry comes from AdminUserLogsMessageType, and additionalInfo carries extra
        /// strings for it.
        /// </summary>
        void GenerateLog(string userName, AdminUserLogsMessageType message, List<string> additionalInfo);
        IList<UserLog> GetTopUsersLogs(int takeAmount);
        void ExportToCSVFile(List<AdminGetUserLogViewModel> mapperLogs, string fileName);
        IList<UserLog> GetUserLogsContainingKeyWord(string searchWord);
        IList<AdminGetUserLogViewModel> GetAllUsersLogsFromRange(DateTime fromDate, DateTime toDate);
    }
}
