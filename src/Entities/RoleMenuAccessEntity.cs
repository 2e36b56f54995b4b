namespace CYRINO.CORE.Entities
{
    /// <summary>
    /// A menu's rights for one user within an application.
    /// </summary>
    public class RoleMenuAccessEntity : UserAccessEntity
    {
        public string ApplicationName { get; set; }
        public string UserName { get; set; }
    }
}
