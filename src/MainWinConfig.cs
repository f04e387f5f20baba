using System.Collections.Generic;
using System.Linq;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// What the main window's setup screen is built from: the process type and its step names in
    /// order.
    /// </summary>
    public class MainWinConfig
    {
        public ProcessType ProcessType { get; private set; }

        public IList<string> StepNames { get; private set; }

        /// <summary>
        /// Reads the workflow, so InitSetupType must have been called.
        /// </summary>
        public static MainWinConfig Build(SetupProcess process)
        {
            return new MainWinConfig
            {
                ProcessType = process.Type,
                StepNames = process.CurrentSteps.Select(s => s.Action.TaskName).ToList()
            };
        }
    }
}
