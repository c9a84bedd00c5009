/*
 * Builds the short result summary for one solved test, filling a new view model from the test's
 * name and type, the result and the maximum points.
 */
using AutoMapper;
using Core.ViewModels.Account.Login;
using Data.Models;

namespace Core.Infrastructure.AutoMapper.TypeConverters
{
    public class SolvedTestAccountLoginSolvedTestViewModelTypeConverter : ITypeConverter<SolvedTest, AccountLoginSolvedTestViewModel>
    {
        public AccountLoginSolvedTestViewModel Convert(SolvedTest source, AccountLoginSolvedTestViewModel destination, ResolutionContext context)
        {
            // A missing solved test or Test gives an empty view model instead of an exception.
            if (source == null || source.Test == null)
                return new AccountLoginSolvedTestViewModel();

            var result = 0;
            // A result that has no value yet is shown as 0.
            if (source.Result.HasValue)
                result = source.Result.Value;

            destination = new AccountLoginSolvedTestViewModel
            {
                Name = source.Test.Name,
                Type = source.Test.Type,
                Result = result,
                MaxPoints = source.MaxPoints
            };

            return destination;
        }
    }
}
