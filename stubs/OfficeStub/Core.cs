// Stand-in for Office's Microsoft.Office.Core interop types, which neither run nor are served
// here: only the members that the add-in calls. CommandBars runs the built-in commands that the
// Excel stand-in registers under Excel's ids.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public enum MsoControlType
    {
        msoControlButton = 1
    }

    public class CommandBars
    {
        internal readonly Dictionary<int, Action> commands = new Dictionary<int, Action>();

        /// <summary>
        /// Finds a built-in command by its id; null when there is none.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            Action command;
            return commands.TryGetValue(Convert.ToInt32(Id), out command) ? new CommandBarControl(command) : null;
        }
    }

    public class CommandBarControl
    {
        private readonly Action command;

        internal CommandBarControl(Action command)
        {
            this.command = command;
        }

        public void Execute()
        {
            command();
        }
    }
}
