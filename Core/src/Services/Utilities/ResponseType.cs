/*
 * Two outcome kinds. Error is listed first, so it is the enum's default value.
 */
namespace Core.Services.Utilities
{
    public enum ResponseType
    {
        Error,
        Ok
    }
}
