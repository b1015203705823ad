/*
 * Bundles one command's menu placement, identifier and display texts with a handler delegate, and
 * Exec just forwards the host wrapper to that delegate.
 */
using System;

namespace SpindleSSMSAddInCore
{
    public class SpindleCommand
    {
        public string CommandBar { get; private set; }

        public string Name { get; private set; }

        public string ButtonText { get; private set; }

        public string ToolTip { get; private set; }

        private Action<IAddInWrapper> _handler;

        /// <summary>
        /// Arguments are stored exactly as given, with no checks.
        /// </summary>
        public SpindleCommand(string commandBar, string name, string buttonText, string toolTip, Action<IAddInWrapper> handler)
        {
            CommandBar = commandBar;
            Name = name;
            ButtonText = buttonText;
            ToolTip = toolTip;

            _handler = handler;
        }

        public void Exec(IAddInWrapper addin)
        {
            // All of the command's behaviour lives in the delegate supplied at construction.
            _handler.Invoke(addin);
        }
    }
}
