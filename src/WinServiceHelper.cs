/*
 * Starts, stops and restarts Windows services through ServiceController, waiting each time for the
 * target status within a timeout. StopK3CloudService applies StopService to those of the four
 * listed services that are installed and currently running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Kingdee.K3.Setup.Fx
{
    public class WinServiceHelper
    {
        /// <summary>
        /// Matched case-insensitively against the names of installed services.
        /// </summary>
        static List<string> K3CloudSvrs = new List<string>
        {
            "K3CloudJobProcess",
            "K3CloudManager",
            "K3CloudMQService",
            "K3CloudGuardService"
        };
        /// <summary>
        /// Stops each listed service that is running, waiting up to the timeout for each. If one
        /// does not reach Stopped in time, WaitForStatus throws a TimeoutException and the rest are
        /// not stopped.
        /// </summary>
        public static void StopK3CloudService(int timeoutMillisecond = 5000)
        {
            // Services in any other state, such as paused or already stopping, are left alone.
            foreach (ServiceController svectr in ServiceController.GetServices().Where(
                t => K3CloudSvrs.Contains(t.ServiceName, StringComparer.CurrentCultureIgnoreCase)))
            {
                if (svectr.Status == ServiceControllerStatus.Running)
                {
                    StopService(svectr.ServiceName, timeoutMillisecond);
                }
            }
        }

        /// <summary>
        /// Throws if the service is not installed or is already running. A TimeoutException from
        /// WaitForStatus means the service did not reach Running in time.
        /// </summary>
        internal static void StartService(string serviceName, int timeoutMilliseconds)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
        }

        /// <summary>
        /// Throws if the service cannot be stopped in its current state, which is why
        /// StopK3CloudService checks Running first.
        /// </summary>
        internal static void StopService(string serviceName, int timeoutMilliseconds)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
        }

        /// <summary>
        /// The stop and start share one timeout budget. Worked case: timeoutMilliseconds of 5000
        /// with a stop taking 1200 ms leaves 3800 ms for the start. A stop that overruns the budget
        /// throws before the start is attempted.
        /// </summary>
        internal static void RestartService(string serviceName, int timeoutMilliseconds)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                int startTick = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                // count the rest of the timeout
                int stopTick = Environment.TickCount;
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (stopTick - startTick));

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
        }
    }
}
