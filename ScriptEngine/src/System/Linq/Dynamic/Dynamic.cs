using System.Linq;
using System.Text;
using System.Reflection;
using System.Linq.Expressions;

namespace System.Linq.Dynamic {
    /// <summary>
    /// A class that supports the dynamic creation of objects.
    /// </summary>
    public abstract class DynamicClass
    {
        /// <summary>
        /// Returns all of the properties of the created object as a string.
        /// </summary>
        public override string ToString()
        {
            // Produces e.g. "{Name=abc, Count=3}". A null value prints as nothing after "=", and
            // property order follows reflection, which is not guaranteed.
            PropertyInfo[] props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            for (int i = 0; i < props.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(props[i].Name);
                sb.Append("=");
                sb.Append(props[i].GetValue(this, null));
            }
            sb.Append("}");
            return sb.ToString();
        }
    }

    class DynamicOrdering
    {
        public Expression Selector;
        public bool Ascending;
    }
}
