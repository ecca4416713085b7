// Stand-in for CSLA .NET, which no package registry here serves: only what the email agent calls.
using System;
using System.Reflection;
using System.Security.Principal;

namespace Csla
{
    /// <summary>
    /// Holds the signed-in principal for the whole process, so the timer's threads see the sign-in made in OnStart.
    /// </summary>
    public static class ApplicationContext
    {
        private static IPrincipal _user = new Security.UnauthenticatedPrincipal();

        public static IPrincipal User
        {
            get { return _user; }
            set { _user = value; }
        }
    }

    /// <summary>
    /// A failure inside a data portal call; its message carries the inner failure's message.
    /// </summary>
    public class DataPortalException : Exception
    {
        public DataPortalException(string message, Exception innerException)
            : base(message + ": " + innerException.Message, innerException)
        {
        }
    }

    /// <summary>
    /// Creates a business object and runs its DataPortal_Fetch(criteria).
    /// </summary>
    public static class DataPortal
    {
        public static T Fetch<T>(object criteria)
        {
            try
            {
                T result = (T)Activator.CreateInstance(typeof(T), true);
                typeof(T).GetMethod("DataPortal_Fetch", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(result, new object[] { criteria });
                return result;
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                throw new DataPortalException("DataPortal.Fetch failed (" + typeof(T).Name + ")", inner);
            }
        }
    }
}

namespace Csla.Security
{
    /// <summary>
    /// The principal of nobody signed in.
    /// </summary>
    public class UnauthenticatedPrincipal : GenericPrincipal
    {
        public UnauthenticatedPrincipal()
            : base(new GenericIdentity(string.Empty), new string[0])
        {
        }
    }
}
