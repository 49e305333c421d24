/*
 * Holds the key names shared by the attribute-reading handler constructor and the configuration
 * element, so both read and write the same settings.
 */
using Microsoft.Practices.EnterpriseLibrary.Common;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Design;

namespace Alrero.ExceptionHandling 
{
    public class Constants
    {
        /// <summary>
        /// Each value is also the literal attribute name in configuration.
        /// </summary>
        public const string ExceptionMessagePropertyName = "ExceptionMessage";
        public const string WrapExceptionTypePropertyName = "WrapExceptionType";
        public const string IncludeOriginalExceptionPropertyName = "IncludeOriginalException";
    }
}
