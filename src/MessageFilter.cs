using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;

namespace CommonToolsRegistryComponent
{
    // Class containing the IOleMessageFilter
    // thread error-handling functions.
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class MessageFilter : IMessageFilter
    {
        // IOleMessageFilter functions.
        // Handle incoming thread requests.
        uint IMessageFilter.HandleInComingCall(uint dwCallType, 
              IntPtr htaskCaller, uint dwTickCount, INTERFACEINFO[] lpInterfaceInfo)
        {
            //Return the flag SERVERCALL_ISHANDLED.
            return 0;
        }

        /// <summary>
        /// Thirty retries at 100 ms each allow about three seconds before a busy call is cancelled.
        /// </summary>
        private static int maxRetries = 30;  // 3 seconds
        private int retryCount = 0;
        private uint lastTickCount = 0;

        // Thread call was rejected, so try again.
        uint IMessageFilter.RetryRejectedCall(IntPtr htaskCallee, 
            uint dwTickCount, uint dwRejectType)
        {
            // Only SERVERCALL_RETRYLATER is retried; any other rejection cancels the call at once.
            if (dwRejectType == 2)
            // flag = SERVERCALL_RETRYLATER. 
            {
                // The ticks count from the start of each call, so a count no greater than the last
                // one means a new call, which gets its own thirty retries.
                if (dwTickCount <= lastTickCount) retryCount = 0;
                lastTickCount = dwTickCount;
                if (retryCount < maxRetries)
                {
                    retryCount++;
                    // Retry the thread call after 100 milliseconds.
                    return 100; 
                }
                // Too busy; cancel call.
                return unchecked((uint)-1);
            }

            // Flag = SERVERCALL_REJECTED
            return unchecked((uint)-1);
        }

        // Thread is blocked and Windows Message is pending.
        uint IMessageFilter.MessagePending(IntPtr htaskCallee, 
            uint dwTickCount, uint dwPendingType)
        {
            // Return the flag PENDINGMSG_WAITDEFPROCESS.
            return 1;
        }
    }
}
