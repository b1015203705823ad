using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using SpindleSSMSAddInCore;

namespace SpindleSSMSAddIn12
{
    public partial class Connect
    {
        /// <summary>
        /// Adds each Spindle command as a named command of this add-in, reusing one that already
        /// exists as ProgID.Name, and places its control on the command bar the command names, so
        /// Exec and QueryStatus receive ProgID.Name.
        /// </summary>
        private void CreateSingleScripterMenuItem()
        {
            Commands2 commands = (Commands2)_applicationObject.Commands;
            CommandBars commandBars = (CommandBars)_applicationObject.CommandBars;
            foreach (SpindleCommand cmd in SpindleCommandsFactory.Commands)
            {
                Command command;
                try
                {
                    command = commands.Item(_addInInstance.ProgID + "." + cmd.Name, -1);
                }
                catch (ArgumentException)
                {
                    object[] contextGuids = new object[] { };
                    command = commands.AddNamedCommand2(_addInInstance, cmd.Name, cmd.ButtonText, cmd.ToolTip, true, 59, ref contextGuids,
                        (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                        (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
                }
                command.AddControl(commandBars[cmd.CommandBar], 1);
            }
        }
    }
}
