/*
 * Declares account operations: registering a user into a group named by string, logging in,
 * token-checked password resets, user lookups and password hashing.
 */
using Data.Models;
using System.Collections.Generic;
using System.Web;

namespace Core.Services.Interfaces
{
    public interface IAccountService : IService
    {
        bool Register(User user, string groupName);
        /// <summary>
        /// The HttpResponseBase parameter gives the implementation the response being built for the
        /// current request.
        /// </summary>
        bool Login(string login, string password, HttpResponseBase response);
        bool ResetPassword(string password, int id);
        IList<Group> GetAllGroups();
        User GetUserByLogin(string login);
        void SendEmail(User user);
        User GetUserById(int userId);
        bool CheckIfUserCanResetPassword(string token, int userId);
        bool ValidateLoginData(string login, string password);
        string GetHashedPassword(string password);
    }
}
