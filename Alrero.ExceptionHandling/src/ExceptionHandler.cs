/*
 * Replaces an incoming exception with a new one built from a configured message, a wrapping type
 * and a flag that decides whether the original becomes the inner exception. Settings come either
 * directly or from a name/value attribute collection, where a missing key falls back to a default
 * message, System.Exception or false. HandleException picks the message and type by the runtime
 * type name of the exception and appends an error-id label. It then builds the wrapping exception
 * through reflection. A private recursive text builder formats an exception together with its
 * inner chain.
 */
using Microsoft.Practices.EnterpriseLibrary.Common;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Design;

namespace Alrero.ExceptionHandling
{
    [ConfigurationElementType(typeof(ExceptionHandlerConfigData))]
    public class ExceptionHandler : IExceptionHandler
    {
        private String _ExceptionMessage;
        private System.Type _WrapExceptionType;
        private bool _IncludeOriginalException;

        /// <summary>
        /// Values are stored as given; a null or empty message is only replaced by the default text
        /// later, inside HandleException.
        /// </summary>
        public ExceptionHandler(String ExceptionMessage, System.Type WrapExceptionType,bool IncludeOriginalException)
        {
            _ExceptionMessage = ExceptionMessage;
            _WrapExceptionType = WrapExceptionType;
            _IncludeOriginalException = IncludeOriginalException;
        }

        /// <summary>
        /// Each value is resolved separately from the collection before the main constructor runs.
        /// </summary>
        public ExceptionHandler(NameValueCollection Attributes)
            : this(GetExceptionMessage(Attributes), GetWrapExceptionType(Attributes), GetIncludeOriginalException(Attributes))
        {
        }

        private static string GetExceptionMessage(NameValueCollection Attributes)
        {
            string m = null;
            // Enumerable.Contains on AllKeys uses the default string comparer, so the key must
            // match case exactly.
            if (Attributes.AllKeys.Contains(Constants.ExceptionMessagePropertyName))
            {
                m = Attributes[Constants.ExceptionMessagePropertyName];
            }
            // An absent key and an empty value both end up with the default text.
            m = GetExceptionMessage(m);
            return m;
        }

        private static string GetExceptionMessage(String MessageText)
        {
            string m = (!string.IsNullOrEmpty(MessageText)) ? MessageText : "An Error has Occurred.\r\nPlease contact your system administrator.";
            return m;
        }

        private static System.Type GetWrapExceptionType(NameValueCollection Attributes)
        {
            var tc = new AssemblyQualifiedTypeNameConverter();
            System.Type t = null;

            if (Attributes.AllKeys.Contains(Constants.WrapExceptionTypePropertyName))
            {
                // A present key is parsed as an assembly-qualified type name; only an absent key
                // yields System.Exception.
                t = ((Type)tc.ConvertFromString(Attributes[Constants.WrapExceptionTypePropertyName]));
            }
            else
            {
                t = typeof(Exception);
            }

            return t;
        }

        private static bool GetIncludeOriginalException(NameValueCollection Attributes)
        {
            bool b = false;
            if (Attributes.AllKeys.Contains(Constants.IncludeOriginalExceptionPropertyName))
            {
                // TryParse ignores case and surrounding whitespace, so "True" works; any
                // unparsable text leaves b false.
                bool.TryParse(Attributes[Constants.IncludeOriginalExceptionPropertyName], out b);
            }
            return b;
        }

        public Exception HandleException(Exception exception, Guid handlingInstanceId)
        {
            // A null exception skips the whole block and is returned as null.
            var newEx = exception;
            Exception innerEx = null;
            string msg = "";
            Type exType = null;
            if (exception != null)
            {
                // Matching uses the simple Name, so the namespace is ignored and a subclass with a
                // different name falls to the default branch.
                switch (exception.GetType().Name)
                {
                    // Keeps its own message and type with no inner exception, so the caller gets a
                    // fresh instance of the same class.
                    case "InvalidSessionException":
                        msg = exception.Message;
                        exType = exception.GetType();
                        break;
                    case "SqlException":

                        // This cast succeeds only if the matched type really is
                        // System.Data.SqlClient.SqlException.
                        SqlException sqlEx = (SqlException)exception;
                        int sqlErrNum = sqlEx.Number;
                        // Beyond the cast, SQL errors are treated exactly like the default branch.
                        msg = GetExceptionMessage(_ExceptionMessage);
                        exType = _WrapExceptionType;
                        innerEx = (_IncludeOriginalException == true) ? exception : null;

                        break;
                    default:
                        msg = GetExceptionMessage(_ExceptionMessage);
                        exType = _WrapExceptionType;
                        innerEx = (_IncludeOriginalException == true) ? exception : null;
                        break;
                }
                // With no configured message the result reads "An Error has Occurred.", then a
                // line with the administrator hint, then a line "Error Id: ".
                msg += LogException(exception);
                // exType must have a public constructor taking (string, Exception). Otherwise
                // this throws here, inside the handler.
                newEx = (Exception)exType.GetConstructor(new[] { typeof(string), typeof(Exception) }).Invoke(new object[] { msg, innerEx });
            }
            return newEx;
        }

        /// <summary>
        /// Level 0 formats the outermost exception without an inner-exception header.
        /// </summary>
        private string GetExceptionText(Exception ex)
        {
            return GetExceptionText(ex, 0);
        }

        private string LogException(Exception exception)
        {
            // The label starts with a line break so it lands on its own line after the message.
            string RetVal = "";
            try
            {
                RetVal += "\r\nError Id: ";
            }
            catch (Exception ex)
            {
                RetVal += "\r\nERROR ID CANNOT BE GENERATED";
            }
            return RetVal;
        }

        /// <summary>
        /// Ex must not be null. For an outer exception with one inner, this yields the outer block,
        /// then a header "Inner Exception 1" and the inner block.
        /// </summary>
        private string GetExceptionText(Exception Ex, int RecursionLevel)
        {
            string RetVal = "";

            string m = Ex.Message;
            string t = Ex.GetType().FullName;
            if (RecursionLevel > 0)
            {
                RetVal = RetVal + "<------------Inner Exception " + RecursionLevel.ToString() + "------------>" + Environment.NewLine;
            }
            // An empty message prints only the full type name, with no trailing colon.
            if (string.IsNullOrEmpty(m))
            {
                RetVal += t;
            }
            else
            {
                RetVal = RetVal + t + ": " + m;
            }
            RetVal += Environment.NewLine;
            if (!string.IsNullOrEmpty(Ex.HelpLink))
            {
                RetVal = RetVal + "HelpLink: " + Ex.HelpLink + Environment.NewLine;
            }
            // StackTrace is null for an exception that was created but never thrown.
            if ((Ex.StackTrace != null))
            {
                RetVal = RetVal + "Stack Trace" + Environment.NewLine + Ex.StackTrace + Environment.NewLine;
            }
            if ((Ex.InnerException != null))
            {
                // Recursion depth equals the length of the inner-exception chain.
                RetVal += GetExceptionText(Ex.InnerException, RecursionLevel + 1);
            }

            return RetVal;
        }
    }
}
