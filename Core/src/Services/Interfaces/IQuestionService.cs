/*
 * Declares a question service contract that adds no members to IService.
 */
namespace Core.Services.Interfaces
{
    public interface IQuestionService : IService
    {
    }
}
