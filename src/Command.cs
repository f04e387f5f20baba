/*
 * Holds an external command and the events raised while it runs. Command stores how the program is
 * launched: file, arguments, hidden window, waiting for it to end, and line-by-line output. Each
 * Riase method puts a result string and a sequence number, together with the command's
 * Description, into a new CommandEventArgs. It then passes them to EventHandlerHelper.Fire, which
 * calls the handlers only when the event has subscribers, so raising an event with nobody
 * listening does nothing.
 */
using System;

namespace Kingdee.K3.Setup.Fx
{
    /// <summary>
    /// 命令执行事件参数
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// All three values are set only here, because the property setters are private; a handler
        /// cannot change what the next handler sees.
        /// </summary>
        public CommandEventArgs(string result, int commandSeq, string commandDescription)
        {
            this.Result = result;
            this.CommandSeq = commandSeq;
            this.CommandDescription = commandDescription;
        }

        /// <summary>
        /// 命令输出
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// The sequence number the runner passes to a Riase method, carried through unchanged.
        /// </summary>
        public int CommandSeq { get; private set; }

        public string CommandDescription { get; private set; }
    }

    /// <summary>
    /// 外部命令。SetupRuntime runs it and raises its events.
    /// </summary>
    public class Command
    {
        public string FileName { get; set; }

        public string Argument { get; set; }

        public string Description { get; set; }

        public bool HideWindow { get; set; }

        /// <summary>
        /// 等待命令结束并读取输出
        /// </summary>
        public bool Wait { get; set; }

        /// <summary>
        /// 逐行实时输出
        /// </summary>
        public bool OnTimeOutPut { get; set; }

        public event EventHandler<CommandEventArgs> BeginExcuted;

        public event EventHandler<CommandEventArgs> ComamdExcuting;

        public event EventHandler<CommandEventArgs> AfterExcuted;

        /// <summary>
        /// Description is read each time an event is raised, so a Description changed between runs
        /// shows up in the later events.
        /// </summary>
        public void RiaseBeginExcutedEvent(string result, int seq)
        {
            EventHandlerHelper.Fire(BeginExcuted, this, new CommandEventArgs(result, seq, Description));
        }

        public void RiaseExcutingEvent(string result, int seq)
        {
            EventHandlerHelper.Fire(ComamdExcuting, this, new CommandEventArgs(result, seq, Description));
        }

        public void RiaseAfterExcutedEvent(string result, int seq)
        {
            EventHandlerHelper.Fire(AfterExcuted, this, new CommandEventArgs(result, seq, Description));
        }
    }
}
