/*
 * Provides UpdateDatabase to the services, which commits a unit of work and turns any failure into
 * a message string instead of an exception.
 */
using System;
using Core.Services.Interfaces;
using Data.Enums;
using Data.UnitOfWork;

namespace Core.Services
{
    public class Service : IService
    {
        /// <summary>
        /// Updates database
        /// </summary>
        /// <param name="unitOfWork"></param>
        /// <returns>string - error message
        /// or
        /// String.Empty</returns>
        public string UpdateDatabase(IUnitOfWork unitOfWork)
        {
            try
            {
                // String.Empty means success. Any exception from the commit is replaced by one
                // fixed message.
                unitOfWork.Commit();
            }
            catch (Exception)
            {
                return "Błąd podczas aktualizacji bazy!";
            }
            return String.Empty;
        }
    }
}
