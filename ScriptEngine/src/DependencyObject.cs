/*
 * An object's type and name in a dependency list, with an optional link type and order.
 */
namespace ScriptEngine
{
    public class DependencyObject
    {
        public string TypeName { get; set; }

        public string ObjectName { get; set; }

        public int? LinkType { get; set; }

        public int? LinkOrder { get; set; }
    }
}
