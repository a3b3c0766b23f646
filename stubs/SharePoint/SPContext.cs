// Stand-in for the SharePoint host (Microsoft.SharePoint.dll), not the product itself: the site of
// the current request and its permission check. The stand-in has no users, groups or sign-in.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// The permissions that a web part asks for.
    /// </summary>
    public enum SPBasePermissions
    {
        ManageWeb
    }

    /// <summary>
    /// The site that the current request is for.
    /// </summary>
    public class SPContext
    {
        private static readonly SPContext current = new SPContext();

        public static SPContext Current
        {
            get { return current; }
        }

        public SPWeb Web
        {
            get { return new SPWeb(); }
        }
    }

    public class SPWeb
    {
        /// <summary>
        /// The stand-in has no sign-in: every visitor is the site's one user, its owner, who holds
        /// every permission.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return true;
        }
    }
}
