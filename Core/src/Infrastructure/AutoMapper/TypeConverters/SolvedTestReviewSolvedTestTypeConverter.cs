/*
 * Copies the result, end time and maximum points of a solved test into the review header.
 */
using AutoMapper;
using Core.ViewModels.Test.Review;
using Data.Models;

namespace Core.Infrastructure.AutoMapper.TypeConverters
{
    public class SolvedTestReviewSolvedTestTypeConverter : ITypeConverter<SolvedTest, TestReviewSolvedTestTestViewModel>
    {
        public TestReviewSolvedTestTestViewModel Convert(SolvedTest source, TestReviewSolvedTestTestViewModel destination, ResolutionContext context)
        {
            // Result and EndDate must both have values; .Value throws InvalidOperationException on
            // either when it is null.
            var viewModel = new TestReviewSolvedTestTestViewModel
            {
                Result = source.Result.Value,

                EndDateTime = source.EndDate.Value,

                MaxPoints = source.MaxPoints
            };

            return viewModel;
        }
    }
}
