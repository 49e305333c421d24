/*
 * Checks how exceptions are turned into what a caller sees, both through ExceptionManager running
 * the configured ServicesPolicy and through ExceptionHandler built directly from a message, a wrap
 * type and an include-original flag. The cases cover replacing any exception with a plain
 * Exception that keeps no trace of the original, and wrapping in a configured type with or without
 * the original. They also cover passing InvalidSessionException through as itself, falling back
 * when no attributes are given, and refusing a wrap type name that does not resolve.
 */
using System;
using System.Collections.Specialized;
using Alrero.ExceptionHandling;
using Alrero.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Xunit;

namespace Alrero.Tests
{
    public class ExceptionHandlingTests
    {
        /// <summary>
        /// Messages are checked only for starting with this text, so anything appended after it
        /// still passes.
        /// </summary>
        private const string Fallback = "An Error has Occurred.\r\nPlease contact your system administrator.";

        [Fact]
        public void ServicesPolicyTranslatesAnyExceptionToTheConfiguredType()
        {
            Exception thrown;
            var original = new FormatException("secret detail");
            // ExceptionManager runs the handlers of the policy entry for FormatException or its
            // nearest base type. thrown is set only under ThrowNewException, so the asserts below
            // also show that action is configured.
            bool rethrow = EnterpriseLibraryContainer.Current.GetInstance<ExceptionManager>()
                .HandleException(original, "ServicesPolicy", out thrown);

            Assert.True(rethrow);
            Assert.Equal(typeof(Exception), thrown.GetType());
            Assert.StartsWith(Fallback, thrown.Message);
            Assert.DoesNotContain("secret detail", thrown.Message);
            Assert.Null(thrown.InnerException);
        }

        [Fact]
        public void ConfiguredMessageAndTypeWrapTheOriginalOnlyWhenIncluded()
        {
            var original = new FormatException("bad");
            foreach (bool include in new[] { true, false })
            {
                var data = new ExceptionHandlerConfigData("Custom text", typeof(InvalidOperationException), include);
                Exception result = new ExceptionHandler(data.ExceptionMessage, data.WrapExceptionType, data.IncludeOriginalException)
                    .HandleException(original, Guid.NewGuid());

                Assert.IsType<InvalidOperationException>(result);
                Assert.StartsWith("Custom text", result.Message);
                // With include false, the expected InnerException is null.
                Assert.Same(include ? original : null, result.InnerException);
            }
            // ArgumentException also has a (string, string) constructor.
            Assert.IsType<ArgumentException>(new ExceptionHandler("Custom text", typeof(ArgumentException), false)
                .HandleException(original, Guid.NewGuid()));
        }

        [Fact]
        public void InvalidSessionExceptionIsRebuiltAsItself()
        {
            // A wrap type and include flag are both given, yet the result is neither wrapped nor
            // given an InnerException.
            Exception result = new ExceptionHandler("Custom text", typeof(InvalidOperationException), true)
                .HandleException(new InvalidSessionException(), Guid.NewGuid());

            Assert.IsType<InvalidSessionException>(result);
            Assert.StartsWith("Invalid Session", result.Message);
            Assert.Null(result.InnerException);
        }

        [Fact]
        public void MissingAttributesGiveTheFallbackMessageAndPlainException()
        {
            // An empty NameValueCollection gives a handler with no message, wrap type or include
            // attribute.
            Exception result = new ExceptionHandler(new NameValueCollection())
                .HandleException(new ArgumentException("x"), Guid.NewGuid());

            Assert.Equal(typeof(Exception), result.GetType());
            Assert.StartsWith(Fallback, result.Message);
            Assert.Null(result.InnerException);
        }

        [Fact]
        public void UnknownWrapExceptionTypeNameIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => new ExceptionHandlerConfigData { WrapExceptionTypeName = "No.Such.Type, Nowhere" });
        }
    }
}
