/*
 * XElement helpers: a case-insensitive local-name check that ignores namespaces, and an attribute
 * reader that trims the value and returns null when the attribute is missing.
 */
using System.Xml.Linq;

namespace Core.Util
{
    public static class Xml
    {
        public static bool IsNamed(this XElement element, string name)
        {
            return string.Compare(element.Name.LocalName, name, System.StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static string GetAttributeValue(this XElement element, string attributeName)
        {
            return element.Attribute(attributeName)?.Value.Trim();
        }
    }
}
