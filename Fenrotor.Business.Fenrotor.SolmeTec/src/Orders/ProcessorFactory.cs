/*
 * Builds a processor object from a configured type name and an XML settings string, all by
 * reflection. Create resolves the type with FindType and reads the settings into a map with
 * ReadSettings. It then calls the widest constructor that the map can fill, converting each value
 * with ConvertValue, and finally applies an optional Timeout setting. Nothing is cached, so every
 * call parses the XML and reflects over the type again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Creates the processor a configured method names: ProcessorType is the processor's type
    /// name (full or assembly-qualified), ProcessorSettings an XML list
    /// &lt;Settings&gt;&lt;Setting Name="testMode"&gt;true&lt;/Setting&gt;...&lt;/Settings&gt; whose names are the
    /// parameter names of one of the processor's constructors (e.g. testMode, login, tranKey). The
    /// constructor whose parameters are all given, with the most parameters, is used; a setting
    /// named Timeout sets the processor's Timeout property.
    /// </summary>
    public static class ProcessorFactory
    {
        /// <summary>
        /// A blank type name gives null. A name that resolves to no type, to a type that is not a
        /// T, or to an abstract type throws instead.
        /// </summary>
        public static T Create<T>(string processorType, string processorSettings) where T : class
        {
            if (String.IsNullOrWhiteSpace(processorType))
                return null;

            Type type = FindType(processorType.Trim());
            if (type == null || !typeof(T).IsAssignableFrom(type) || type.IsAbstract)
                throw new InvalidOperationException("The processor type " + processorType + " is not a " + typeof(T).FullName + ".");

            var settings = ReadSettings(processorSettings);
            // Parameter names match settings without regard to case, so a setting named TESTMODE
            // fills testMode. A parameterless constructor always qualifies. For example, with
            // constructors (testMode) and (testMode, login, tranKey) and only testMode and login
            // given, the one-parameter constructor is used.
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => settings.ContainsKey(p.Name)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException("The settings of " + processorType + " do not give the parameters of any of its constructors.");

            object[] arguments = constructor.GetParameters().Select(p => ConvertValue(settings[p.Name], p.ParameterType)).ToArray();
            var processor = (T)constructor.Invoke(arguments);

            string timeout;
            PropertyInfo timeoutProperty = type.GetProperty("Timeout");
            // Runs after construction, so a missing or read-only Timeout property quietly leaves
            // the setting unused.
            if (settings.TryGetValue("Timeout", out timeout) && timeoutProperty != null && timeoutProperty.CanWrite)
                timeoutProperty.SetValue(processor, ConvertValue(timeout, timeoutProperty.PropertyType), null);
            return processor;
        }

        /// <summary>
        /// The key comes from a Name or name attribute, else the element's own name, so
        /// &lt;testMode&gt;true&lt;/testMode&gt; also works. Duplicate names keep the last value,
        /// and malformed XML makes Parse throw.
        /// </summary>
        public static Dictionary<string, string> ReadSettings(string processorSettings)
        {
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (String.IsNullOrWhiteSpace(processorSettings))
                return settings;
            foreach (var element in XElement.Parse(processorSettings).Elements())
            {
                var name = (string)element.Attribute("Name") ?? (string)element.Attribute("name") ?? element.Name.LocalName;
                settings[name] = element.Value;
            }
            return settings;
        }

        private static Type FindType(string name)
        {
            // Type.GetType handles assembly-qualified names. The loop then tries the plain full
            // name in each already loaded assembly and returns the first match.
            Type type = Type.GetType(name, false);
            if (type != null)
                return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name, false);
                if (type != null)
                    return type;
            }
            return null;
        }

        private static object ConvertValue(string value, Type type)
        {
            // Nullable targets convert as their underlying type. An empty value gives 0 or false
            // for plain value types and null otherwise. Enum names ignore case, and invariant
            // culture reads "1.5" the same on any server.
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (String.IsNullOrEmpty(value) && target != typeof(string))
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target == typeof(string))
                return value;
            if (target.IsEnum)
                return Enum.Parse(target, value, true);
            if (target == typeof(Uri))
                return new Uri(value);
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
