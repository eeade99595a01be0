// Stands in for Enterprise Library's Exception Handling Application Block: only the member that
// FileTransferDataAccess calls. A policy is an appSettings entry keyed by its name; the value
// "Rethrow" asks the caller to rethrow, anything else (or no entry) has the exception swallowed.
using System;
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public static class ExceptionPolicy
    {
        public static bool HandleException(Exception exceptionToHandle, string policyName)
        {
            Console.Error.WriteLine(policyName + ": " + exceptionToHandle);
            return string.Equals(ConfigurationManager.AppSettings[policyName], "Rethrow", StringComparison.OrdinalIgnoreCase);
        }
    }
}
