using System.Security.Principal;
using Csla;
using Csla.Security;

namespace FASTER.Application.Security
{
    /// <summary>
    /// The identity of a signed-in FASTER user
    /// </summary>
    public class ZENNOTIAIdentity : IIdentity
    {
        public ZENNOTIAIdentity(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string AuthenticationType
        {
            get { return "ZENNOTIA"; }
        }
        public bool IsAuthenticated
        {
            get { return true; }
        }
    }

    /// <summary>
    /// The principal of a signed-in FASTER user
    /// </summary>
    public class ZENNOTIAPrincipal : GenericPrincipal
    {
        public ZENNOTIAPrincipal(ZENNOTIAIdentity identity)
            : base(identity, new string[0])
        {
        }

        /// <summary>
        /// Signs the current user out
        /// </summary>
        public static void Logout()
        {
            ApplicationContext.User = new UnauthenticatedPrincipal();
        }
    }
}
