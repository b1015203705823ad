using System;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
    /// <summary>
    /// Runs an update of a form from a background task: on the form's thread once its window
    /// exists, directly before that.
    /// </summary>
    internal static class FormThread
    {
        public static void Run(Control form, Action update)
        {
            if (form.IsHandleCreated) form.BeginInvoke(update); else update();
        }
    }
}
