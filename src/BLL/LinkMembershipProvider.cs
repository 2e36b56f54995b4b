using System.Web.Security;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// The membership provider the web applications name in their web.config. Users live in the
    /// ASP.NET membership tables (aspnet_Applications, aspnet_Membership, ...).
    /// </summary>
    public class LinkMembershipProvider : SqlMembershipProvider
    {
        /// <summary>
        /// The default membership provider configured for the running application.
        /// </summary>
        public static MembershipProvider GetMembership()
        {
            return Membership.Provider;
        }
    }
}
