// Stands in for the Crittercism crash-report SDK (CrittercismAndroid, CrittercismException):
// nothing is reported anywhere; breadcrumbs (the game's log lines) go to the console.
using System;

namespace Assets.Dependencies.Advertising.Crittercism
{
    public static class CrittercismAndroid
    {
        public static void Init(string appId)
        {
        }

        public static void LogHandledException(Exception e)
        {
        }

        public static void SetUsername(string username)
        {
        }

        public static void LeaveBreadcrumb(string breadcrumb)
        {
            Console.WriteLine(breadcrumb);
        }
    }

    /// <summary>
    /// An error the game reports as handled, with a name and a reason.
    /// </summary>
    public class CrittercismException : Exception
    {
        public CrittercismException(string name, string reason) : base(name + ": " + reason)
        {
        }
    }
}
