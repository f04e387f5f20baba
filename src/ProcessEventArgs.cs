/*
 * Carries the data for setup progress and finish events. ProgressEventArgs holds a progress value,
 * a message, optional expected and elapsed times and a SelectionSeq that tells which process sent
 * it, which defaults to MSIPackage. TaskFinishEventArgs reports whether a task was cancelled and
 * which one sent the event.
 */
using System;

namespace Kingdee.K3.Setup.Fx
{
	public class ProgressEventArgs : EventArgs
	{
		/// <summary>
		/// The parameterless form reports zero progress with no message, tagged with the default
		/// sequence name.
		/// </summary>
		public ProgressEventArgs() : this(0, null, "MSIPackage")
		{
		}

        public ProgressEventArgs(int progress, string message,string selectionSeq="MSIPackage")
		{
			this.Progress = progress;
			this.Message = message;
            this.SelectionSeq = selectionSeq;
            ForwardProgress = true;
		}

		/// <summary>
		/// Chains to the two-argument constructor with the default sequence and then overwrites
		/// SelectionSeq, so the result carries the caller's value.
		/// </summary>
		public ProgressEventArgs(int progress, string message, System.TimeSpan expected, System.TimeSpan elapsed, string selectionSeq="MSIPackage")
			: this(progress, message,"MSIPackage")
		{
			this.ExpectedTimeSpan = expected;
			this.ElapsedTimeSpan = elapsed;
			this.SelectionSeq = selectionSeq;
            ForwardProgress = true;
		}

        public string Message { get; internal set; }

        public int Progress { get; internal set; }

        public TimeSpan ExpectedTimeSpan { get; internal set; }

        public TimeSpan ElapsedTimeSpan { get; internal set; }

        /// <summary>
        /// 用于区分是那个过程产生的进度条
        /// </summary>
        public string SelectionSeq{get;set;}

        /// <summary>
        /// Every constructor sets this to true, so it is false only if a caller assigns it
        /// afterwards.
        /// </summary>
        public bool ForwardProgress { get; set; }
	}

	public class TaskFinishEventArgs : EventArgs
	{
        /// <summary>
        /// 执行完成
        /// </summary>
        /// <param name="beCancelled">任务是否被取消</param>
        /// <param name="selectionSeq">是哪个任务发出事件的</param>
        public TaskFinishEventArgs(bool beCancelled, string selectionSeq = "MSIPackage")
		{
			this.BeCancelled = beCancelled;
            SelectionSeq = selectionSeq;
		}

        public bool BeCancelled { get; private set; }
        public string SelectionSeq { get; private set; }
	}
}
