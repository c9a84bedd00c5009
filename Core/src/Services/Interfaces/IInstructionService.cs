/*
 * Declares reading the instruction text and replacing it, returning a string.
 */
namespace Core.Services.Interfaces
{
    public interface IInstructionService : IService
    {
        string Get();
        string Edit(string instruction);
    }
}
