namespace Core.Authorization.Attributes
{
    /// <summary>
    /// The project's authorize attribute: MVC's role check, so an action's own attribute can stand
    /// under [OverrideAuthorization].
    /// </summary>
    public class AuthorizeAttribute : System.Web.Mvc.AuthorizeAttribute
    {
    }
}
