/*
 * Declares one operation: looking up a user by login string.
 */
using Data.Models;

namespace Core.Services.Interfaces
{
    public interface IHomeService : IService
    {
        User GetUserByLogin(string login);
    }
}
