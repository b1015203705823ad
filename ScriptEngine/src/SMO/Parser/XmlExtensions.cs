/*
 * Small XElement helpers that return null or a default value when a child element or attribute is
 * missing, instead of throwing.
 */
using System;
using System.Xml.Linq;

namespace ScriptEngine.SMO.Parser
{
    public static class XmlExtensions
    {
        
        public static string GetElementValue(this XElement root, string name)
        {
            XElement child = root.Element(name);
            if (child == null)
                return null;
            return child.Value;
        }

        public static string GetAttributeValue(this XElement root, string name)
        {
            XAttribute child = root.Attribute(name);
            if (child == null)
                return null;
            return child.Value;
        }

        /// <summary>
        /// A missing or empty attribute gives defaultValue. Other text goes through
        /// Convert.ChangeType with the current culture and throws FormatException if it doesn't
        /// convert, for example "yes" for bool.
        /// </summary>
        public static T GetAttributeValue<T>(this XElement root, string name, T defaultValue = default(T))
        {
            string attributeValue = root.GetAttributeValue(name);
            if (!string.IsNullOrEmpty(attributeValue))
            {
                return (T)Convert.ChangeType(attributeValue, typeof(T));
            }
            return defaultValue;
        }

    }
}
