/*
 * Enumerates four user log message types, Login through Test, implicitly numbered zero to three.
 */
namespace Data.Enums
{
    public enum AdminUserLogsMessageType
    {
        Login,
        Browse,
        Statement,
        Test
    }
}
