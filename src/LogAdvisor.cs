/*
 * Writes one configured log entry; PreDo and PostDo each write the same Reason and Message, so set
 * both before either call.
 */
namespace Kingdee.K3.Setup.Fx
{
    public class LogAdvisor
    {
        private Log loger;

        public LogAdvisor(Log loger)
        {
            this.loger = loger;
        }

        public LogEntryReason Reason { get; set; }
        public string Message { get; set; }

        public void PreDo()
        {
            loger.Write(Reason, Message);
        }

        public void PostDo()
        {
            loger.Write(Reason, Message);
        }
    }
}
