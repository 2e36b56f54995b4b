namespace CYRINO.CORE.Entities
{
    /// <summary>
    /// Used by the Maintenance -> Tools Page to identify the current process a user is in
    /// </summary>
    public class LinkProcessEntity
    {
        /// <summary>
        /// The process code
        /// </summary>
        public string ProcessCode { get; set; }
    }
}
