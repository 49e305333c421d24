/*
 * Stores the three handler settings in the configuration property bag under the shared key names
 * and registers an ExceptionHandler built from them. The wrapping type is kept as an
 * assembly-qualified name string, and WrapExceptionType converts between that string and a Type
 * with one converter. The name setter validates by conversion before storing. GetRegistrations
 * hands the container a factory that reads the current property values each time it builds a
 * handler.
 */
using Microsoft.Practices.EnterpriseLibrary.Common;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Design;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ContainerModel;

namespace Alrero.ExceptionHandling 
{
    [DisplayName("Exception Translation Handler")]
    [Description("A handler that will translate Exceptions into other exception types")]
    public class ExceptionHandlerConfigData: ExceptionHandlerData
    {
        /// <summary>
        /// One converter serves both directions: name to Type on read, Type to name on write.
        /// </summary>
        private TypeConverter _TypeConverter = new AssemblyQualifiedTypeNameConverter();

        /// <summary>
        /// Passing ExceptionHandler tells the base element which handler class this configuration
        /// describes.
        /// </summary>
        public ExceptionHandlerConfigData(): base(typeof(ExceptionHandler))
        {

        }

        /// <summary>
        /// this() runs first so the handler type is set before any property is assigned.
        /// </summary>
        public ExceptionHandlerConfigData(string ExceptionMessageConfigData, Type WrapExceptionTypeConfigData, bool IncludeOriginalExceptionConfigData) : this()
        {
            this.ExceptionMessage = ExceptionMessageConfigData;
            this.WrapExceptionType = WrapExceptionTypeConfigData;
            this.IncludeOriginalException = IncludeOriginalExceptionConfigData;
        }

        [ConfigurationProperty(Constants.WrapExceptionTypePropertyName, IsRequired = true)]
        [DisplayName("Wrapping Exception Type")]
        [Description("The type to wrap the Exception with")]
        [Editor("Microsoft.Practices.EnterpriseLibrary.Configuration.Design.ComponentModel.Editors.TypeSelectionEditor, Microsoft.Practices.EnterpriseLibrary.Configuration.DesignTime", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [BaseType(typeof(System.Exception), TypeSelectorIncludes.BaseType)]
        public String WrapExceptionTypeName
        {
            get
            {
                return (String)base[Constants.WrapExceptionTypePropertyName];
            }
            set
            {
                _TypeConverter.ConvertFromString(value);
                // Since we make sure the type is valid by doing the above conversion,
                // we can safely store the string
                base[Constants.WrapExceptionTypePropertyName] = value;
            }
        }

        public Type WrapExceptionType
        {
            get
            {
                // The Type is resolved again from the stored name on every read; nothing is
                // cached.
                return (Type)_TypeConverter.ConvertFrom(WrapExceptionTypeName);
            }
            set
            {
                // ConvertToString produces the assembly-qualified name, which the name setter then
                // checks by converting it back.
                WrapExceptionTypeName = _TypeConverter.ConvertToString(value);
            }
        }

        /// <summary>
        /// An absent attribute reads as an empty string, which the handler swaps for its default
        /// message.
        /// </summary>
        [ConfigurationProperty(Constants.ExceptionMessagePropertyName, IsRequired = false, DefaultValue = "")]
        [DisplayName("Exception Message")]
        [Description("Exception message for wrapped exception. If empty, standard exception message will be used")]
        public String ExceptionMessage
        {
            get
            {
                return (String)base[Constants.ExceptionMessagePropertyName];
            }
            set
            {
                base[Constants.ExceptionMessagePropertyName] = value;
            }
        }

        /// <summary>
        /// When absent, the original exception is not attached as the inner exception.
        /// </summary>
        [ConfigurationProperty(Constants.IncludeOriginalExceptionPropertyName, IsRequired = false, DefaultValue=false)]
        [DisplayName("Include Original Exception")]
        [Description("If true, the original Exception will be passed as the inner exception in the wrapped exception. If false, the original Exception is not passed up")]
        public bool IncludeOriginalException
        {
            get
            {
                return (bool)base[Constants.IncludeOriginalExceptionPropertyName];
            }
            set
            {
                base[Constants.IncludeOriginalExceptionPropertyName] = value;
            }
        }

        /// <summary>
        /// Yields exactly one registration, named prefix plus element Name so handlers in different
        /// policies don't collide; the lambda reads the properties when the container invokes it,
        /// not when the registration is created.
        /// </summary>
        public override IEnumerable<Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ContainerModel.TypeRegistration> GetRegistrations(string namePrefix)
        {
            yield return new TypeRegistration<IExceptionHandler>(() =>
                new ExceptionHandler(this.ExceptionMessage, this.WrapExceptionType, this.IncludeOriginalException)
                ) { Name = namePrefix + Name };
        }
    }
}
