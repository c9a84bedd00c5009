namespace Core.Authorization.Constants
{
    /// <summary>
    /// The roles stored in User.Role; nameof gives the role names.
    /// </summary>
    public enum RoleType
    {
        SuperAdmin,
        Admin,
        Student
    }
}
