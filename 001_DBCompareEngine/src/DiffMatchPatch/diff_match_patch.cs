using System;
using System.Collections.Generic;

namespace DiffMatchPatch
{
    /// <summary>
    /// The data structure representing a diff is a List of Diff objects:
    /// {Diff(operation: Operation.DELETE, text: "Hello"), Diff(Operation.INSERT, "Goodbye"), 
    ///  Diff(Operation.EQUAL, " world.")}
    /// which means: delete "Hello", add "Goodbye" and keep " world."
    /// </summary>
    public enum Operation
    {
        DELETE, INSERT, EQUAL
    }

    /// <summary>
    /// Class representing one diff operation.
    /// </summary>
    public class Diff
    {

        /// <summary>
        /// One of: INSERT, DELETE or EQUAL.
        /// </summary>
        public Operation operation;
        // The text associated with this diff operation.
        public string text;

        /// <summary>
        /// Constructor.  Initializes the diff with the provided values.
        /// </summary>
        /// <param name="operation">One of INSERT, DELETE or EQUAL</param>
        /// <param name="text">The text being applied</param>
        public Diff(Operation operation, string text)
        {
            this.operation = operation;
            this.text = text;
        }

        /// <summary>
        /// Display a human-readable version of this Diff.
        /// </summary>
        /// <returns>text version</returns>
        public override String ToString()
        {
            // Newlines are shown as ¶ so each diff prints on a single line.
            string prettyText = this.text.Replace('\n', '¶');
            return "Diff(" + this.operation + ",\"" + prettyText + "\")";
        }

        /// <summary>
        /// Value equality on operation and text, matching GetHashCode.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to Diff return false.
            Diff p = obj as Diff;
            // The cast to object forces a reference null check.
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return p.operation == this.operation && p.text == this.text;
        }

        /// <summary>
        /// Chosen when the argument's static type is Diff, and applies the same rule as above.
        /// </summary>
        public bool Equals(Diff obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // Return true if the fields match:
            return obj.operation == this.operation && obj.text == this.text;
        }

        public override int GetHashCode()
        {
            // Throws NullReferenceException when text is null.
            return text.GetHashCode() ^ operation.GetHashCode();
        }
    }
}
