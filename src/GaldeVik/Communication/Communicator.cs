/*
 * Runs the connection on a background thread as a state machine over CommStat: open, send, wait a
 * cycle, receive, then send again, resend the same packet, or close. A good receive clears the
 * miss counter and the connection-test flag; misses lead to resends, and 50 misses in a row close
 * the link. ComStartEventHdl fires once after the first cycle, reply or not, and ComCloseEventHdl
 * fires when the thread ends, after which both events are cleared.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace GaldeVik.Communication
{
    public class Communicator
    {
        #region Fields
        //communication handler
        private CommHandler commHandler;
        //flag: run
        private bool continueThread = true;
        /// <summary>
        /// Written by the background thread and by CloseComm.
        /// </summary>
        private CommStat commStatus = CommStat.NotConnect;
        //communication cycle
        const int normalCycleMs = 95;
        /// <summary>
        /// Wait after sending when the fast cycle is set; the normal wait is 95 ms.
        /// </summary>
        public const int ShortCycleMs = 25;
        public const int WriteCycleMs = 5;
        private int cycleMs = 95;
        /// <summary>
        /// True until the first good reply; passed to SendMessage and lengthens the wait on misses.
        /// </summary>
        private bool tryConnect = true;
        private bool isFirstReceived = true;

        #endregion
        //communication status
        public CommStat CommStatus
        {
            get { return commStatus; }
        }
        public Protocol.ErrorComm ErrorComm
        {
            // Reads through the handler's current unpack event, so it follows a replaced receive
            // buffer.
            get { return commHandler.unpackDataEvent.ErrorCommId; }
        }
        // communication start event 
        public event EventHandler ComStartEventHdl;
        public event EventHandler ComCloseEventHdl;

        // watchdog timer
        System.Threading.Timer watchTimer;
        System.Threading.Thread backThread;

        /// <summary>
        /// Set by the state machine on receives and while still trying to connect; WatchThread
        /// clears it.
        /// </summary>
        bool receivFlag = false;

        // constructor
        public Communicator(CommHandler commhd)
        {
            commHandler = commhd;
        }
        // start communication
        public void StartComm()
        {
            // Resets the flags so a restarted connection again sends a test packet and raises the
            // start event; a new thread is created on each call.
            continueThread = true;
            tryConnect = true;
            isFirstReceived = true;
            SetFastCycle(false);

            backThread = new Thread(stateMachineThread);
            backThread.IsBackground = true;
            backThread.Start();
        }
        /// close communication
        public void CloseComm()
        {
            // The loop ends at its next check; the port is closed here on the calling thread.
            continueThread = false;
            commHandler.CloseCommPort();
            commStatus = CommStat.NotConnect;
        }

        public void SetFastCycle(bool isFast)
        {
            if (isFast)
                cycleMs = ShortCycleMs;
            else
                cycleMs = normalCycleMs;
        }

        //communication state machine
        private void stateMachineThread()
        {
            // Consecutive misses; a good reply sets it back to 0.
            int errCnt = 0;
            while (continueThread)
            {
                switch (commStatus)
                {
                    case CommStat.NotConnect:
                        if (commHandler.OpenCommPort())
                        {
                            commStatus = CommStat.Sending;
                        }
                        else
                        {
                            // A failed open ends the thread, which still raises ComCloseEventHdl.
                            continueThread = false;
                        }

                        break;
                    case CommStat.Sending:
                        // send interval
                        Thread.Sleep(5);                    
                        // Timing example: 5 ms here plus the 95 ms receive wait gives about 100 ms
                        // per cycle before transfer time.
                        if (commHandler.SendMessage(tryConnect))
                        {
                            commStatus = CommStat.Receiving;
                        }
                        else
                            commStatus = CommStat.Closing;
                        break;
                    case CommStat.ReSending:
                        if (commHandler.ReSendMessage())
                        {
                            commStatus = CommStat.Receiving;
                        }
                        else
                            commStatus = CommStat.Closing;
                        break;
                    case CommStat.Receiving:
                        // receive cycle
                        Thread.Sleep(cycleMs);

                        if (commHandler.ReceiveMessage())
                        {
                            // An error reply closes the connection rather than resending.
                            if(commHandler.unpackDataEvent.ErrorCommId != Protocol.ErrorComm.None) {
                                commStatus = CommStat.Closing;
                                break;
                            }
                            receivFlag = true;
                            tryConnect = false;
                            errCnt = 0;

                            if (isFirstReceived)
                            {
                                if (ComStartEventHdl != null)
                                {
                                    ComStartEventHdl(this, new EventArgs());
                                }

                                isFirstReceived = false;
                            }
                            commStatus = CommStat.Sending;
                        }
                        else
                        {
                            errCnt++;
                            // A one-off extra 10 ms pause on the fourth miss in a row.
                            if (errCnt == 4) Thread.Sleep(10);
                            if (errCnt < 50)
                            {
                                // While no reply has ever arrived, each miss waits a further cycle
                                // before resending, doubling the interval.
                                if (tryConnect)
                                {
                                    receivFlag = true;
                                    Thread.Sleep(cycleMs);
                                }
                                commStatus = CommStat.ReSending;
                            }
                            else
                            {
                                // Reached on the fiftieth miss in a row.
                                commStatus = CommStat.Closing;
                            }

                            // On the very first cycle a miss still raises the start event and
                            // moves to Sending, overriding the resend or close chosen above, so
                            // the next packet is repacked.
                            if (isFirstReceived)
                            {
                                if (ComStartEventHdl != null)
                                {
                                    ComStartEventHdl(this, new EventArgs());
                                }
                                commStatus = CommStat.Sending;
                                isFirstReceived = false;
                            }
                        }
                        break;
                    case CommStat.Closing:
                        commHandler.CloseCommPort();
                        commStatus = CommStat.NotConnect;
                        continueThread = false;
                        break;
                }
            }
            // Set here too because a CloseComm call can stop the loop from any state.
            commStatus = CommStat.NotConnect;
            if (ComCloseEventHdl != null)
                ComCloseEventHdl(this, new EventArgs());
            // Clearing the events means subscribers must attach again before the next StartComm.
            ComStartEventHdl = null;
            ComCloseEventHdl = null;
        }

        //initilize watch dog timer
        private void WatchInit()
        {
            // Created with zero due time and period so it fires once at once; StartWatch then
            // makes it fire every 4 seconds.
            if (watchTimer == null)
            {
                // watchdog timer
                watchTimer = new System.Threading.Timer(WatchThread, null, 0, 0);
            }
            // start watchdog timer
            StartWatch();
        }
        //start Timer
        private void StartWatch()
        {
            watchTimer.Change(4000, 4000);
        }
        //stop Timer
        private void StopWatch()
        {
            // -1 for both values disables the timer.
            watchTimer.Change(-1, -1);
        }
        
        // timer event: check receiving
        private void WatchThread(Object state)
        {
            // Runs on a thread-pool thread, concurrently with the state machine.
            receivFlag = false;
        }
    }
}
