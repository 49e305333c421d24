// Stand-in for Enterprise Library 5's exception handling block, which NuGet does not serve here.
// It holds only the members that this project calls, written from their callers. ExceptionManager
// reads the exceptionHandling section in Enterprise Library's own layout and runs its handlers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common
{
    // The handler's files import this namespace; a namespace exists only through a type in it.
    internal static class NamespaceMarker { }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class EnterpriseLibraryContainer
    {
        public static EnterpriseLibraryContainer Current { get; } = new EnterpriseLibraryContainer();

        public T GetInstance<T>() where T : new()
        {
            return new T();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; }
    }

    /// <summary>
    /// Between a Type and its assembly-qualified name; a name that does not resolve throws.
    /// </summary>
    public class AssemblyQualifiedTypeNameConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return Type.GetType((string)value, true);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return ((Type)value).AssemblyQualifiedName;
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Design
{
    public enum TypeSelectorIncludes { BaseType }

    [AttributeUsage(AttributeTargets.Property)]
    public class BaseTypeAttribute : Attribute
    {
        public BaseTypeAttribute(Type baseType, TypeSelectorIncludes selectorIncludes) { }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ContainerModel
{
    public class TypeRegistration
    {
        public string Name { get; set; }

        internal Func<object> Build;
    }

    public class TypeRegistration<T> : TypeRegistration
    {
        public TypeRegistration(Expression<Func<T>> expression)
        {
            Func<T> create = expression.Compile();
            Build = () => create();
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public interface IExceptionHandler
    {
        Exception HandleException(Exception exception, Guid handlingInstanceId);
    }

    public class ExceptionManager
    {
        /// <summary>
        /// Runs the handlers of the policy's entry for the exception's type or its nearest base
        /// type. ThrowNewException hands back the handlers' exception; None returns false.
        /// </summary>
        public bool HandleException(Exception exceptionToHandle, string policyName, out Exception exceptionToThrow)
        {
            exceptionToThrow = null;
            var settings = (ExceptionHandlingSettings)ConfigurationManager.GetSection("exceptionHandling");
            XElement policy = settings.Xml.Element("exceptionPolicies").Elements("add")
                .First(p => (string)p.Attribute("name") == policyName);
            XElement entry = null;
            for (Type t = exceptionToHandle.GetType(); entry == null && t != null; t = t.BaseType)
            {
                entry = policy.Element("exceptionTypes").Elements("add")
                    .FirstOrDefault(e => Type.GetType((string)e.Attribute("type")) == t);
            }
            if (entry == null)
            {
                return true;
            }
            Exception current = exceptionToHandle;
            Guid handlingInstanceId = Guid.NewGuid();
            foreach (XElement element in entry.Element("exceptionHandlers").Elements("add"))
            {
                Type handlerType = Type.GetType((string)element.Attribute("type"), true);
                Type dataType = handlerType.GetCustomAttribute<ConfigurationElementTypeAttribute>().ConfigurationType;
                var data = (ExceptionHandlerData)Activator.CreateInstance(dataType);
                data.Load(element);
                var handler = (IExceptionHandler)data.GetRegistrations("").First().Build();
                current = handler.HandleException(current, handlingInstanceId);
            }
            string action = (string)entry.Attribute("postHandlingAction") ?? "NotifyRethrow";
            if (action == "ThrowNewException")
            {
                exceptionToThrow = current;
            }
            return action != "None";
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration
{
    /// <summary>
    /// The exceptionHandling section, kept as its XML for ExceptionManager.
    /// </summary>
    public class ExceptionHandlingSettings : ConfigurationSection
    {
        internal XElement Xml;

        protected override void DeserializeSection(XmlReader reader)
        {
            Xml = XElement.Load(reader);
        }
    }

    public class ExceptionHandlerData : ConfigurationElement
    {
        public ExceptionHandlerData() { }

        public ExceptionHandlerData(Type type)
        {
            HandlerTypeName = type.AssemblyQualifiedName;
        }

        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("type")]
        public string HandlerTypeName
        {
            get { return (string)base["type"]; }
            set { base["type"] = value; }
        }

        public virtual IEnumerable<Common.Configuration.ContainerModel.TypeRegistration> GetRegistrations(string namePrefix)
        {
            yield break;
        }

        /// <summary>
        /// Fills the element from a handler's attributes in the configuration file.
        /// </summary>
        internal void Load(XElement element)
        {
            using (XmlReader reader = element.CreateReader())
            {
                reader.MoveToContent();
                DeserializeElement(reader, false);
            }
        }
    }
}
