namespace CYRINO.CORE.Entities
{
    /// <summary>
    /// One menu's rights for the logged-in user, as read from the role menu access functions.
    /// </summary>
    public class UserAccessEntity
    {
        public string MenuCode { get; set; }
        public string MenuDescription { get; set; }
        public bool Active { get; set; }
        public bool AllowAdd { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowDelete { get; set; }
    }
}
