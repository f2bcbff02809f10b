/*
 * Moves raw bytes over a serial port or a TCP socket for the protocol layer. CommHandler owns the
 * send and receive buffers, each wrapped in a PackageDataEvent. It raises PackData before sending
 * so a subscriber can fill the send buffer and set its length, and UnpackData after receiving so a
 * subscriber can parse the receive buffer. COMCommHandler and SocketCommHandler open and close
 * their channel, write the packed bytes, wait for a reply and set its length, then defer to the
 * base for the events. A caller opens the port, then alternates SendMessage and ReceiveMessage,
 * using ReSendMessage to repeat the last packet without repacking it.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace GaldeVik.Communication
{
    public enum ConnectType
    { 
	    COM,
        Socket,
        USB,
        Other
    }

    /// <summary>
    /// States of the cycle run by Communicator's state machine.
    /// </summary>
    public enum CommStat
    { 
        NotConnect,
        Sending,
        Receiving,
        Closing,
        ReSending
    }

    /// <summary>
    /// Base for one connection; subclasses call the base methods after their own I/O has succeeded,
    /// so the events fire only on a usable channel.
    /// </summary>
    public abstract class CommHandler
    {
        /// <summary>
        /// Send buffer size; a packet stays near it because packing stops taking commands close to
        /// its end.
        /// </summary>
        protected int sendBuffLen = 200;
        /// <summary>
        /// Initial receive size; the serial handler may double it while a long reply arrives, and
        /// the socket handler replaces it with an array sized to each read.
        /// </summary>
        protected int rcvBuffLen = 3000;

        /// <summary>
        /// Static, so it counts opens minus closes across all handlers in the process.
        /// </summary>
        private static int connCnt = 0;     // connection couter

        protected bool isConnected = false;

        #region events

        //事件定义
        public event EventHandler PackData;
        /// <summary>
        /// Raised with unpackDataEvent once at least five bytes, header plus CRC, have been
        /// received.
        /// </summary>
        public event EventHandler UnpackData;
        /// <summary>
        /// Raised with null args each time a port opens successfully.
        /// </summary>
        public event EventHandler ResetComBuffer;

        #endregion


        #region Fields

        protected byte[] sendBuff;
        protected byte[] rcvBuff;
        /// <summary>
        /// Wraps sendBuff by reference, so a PackData subscriber writing into Package writes the
        /// bytes that are then sent.
        /// </summary>
        internal PackageDataEvent packDataEvent;
        /// <summary>
        /// Wraps rcvBuff the same way; subclasses replace it when they replace the buffer, and
        /// Communicator reads its ErrorCommId after each receive.
        /// </summary>
        internal PackageDataEvent unpackDataEvent;

        #endregion

        public bool IsConnected
        {
            get { return isConnected; }
            set { isConnected = value; }
        }

        /// <summary>
        /// Node of the connection data this handler was made for.
        /// </summary>
        public byte NodeIndex { get; private set; }

        //constructor
        public CommHandler(ConnData connData, bool test) // create data buffer
        {
            // Buffers are created here, before any subclass constructor body runs, so subclasses
            // only add channel settings.
            sendBuff = new byte[sendBuffLen];
            rcvBuff = new byte[rcvBuffLen];

            packDataEvent = new PackageDataEvent(sendBuff);
            unpackDataEvent = new PackageDataEvent(rcvBuff);
            NodeIndex = connData.NodeIndex;
        }

        //open com port or socket port
        public virtual bool OpenCommPort()
        {
            // Counted, and ResetComBuffer raised, only after a subclass opened its channel.
            connCnt++;
            if (this.ResetComBuffer != null)
            {
                ResetComBuffer(this, null);
            }
            return true;
        }

        // close com port or socket port
        public virtual bool CloseCommPort()
        {
            connCnt--;
            return true;
        }

        // send message
        public virtual bool SendMessage(bool sendVersionData)
        {
            // Tells the pack subscriber whether this is a connection-test packet; Communicator
            // passes true until the first good reply.
            packDataEvent.IsConnTest = sendVersionData;
            if (this.PackData != null)
            {
                // The subscriber runs synchronously, so packing has finished and RealLen is set
                // before the subclass writes sendBuff.
                PackData(this, packDataEvent);
            }
            return true;
        }
        //receive message
        public virtual bool ReceiveMessage()
        {
            if (UnpackData != null)
            {
                // Five bytes is the smallest frame, three of header and two of CRC; shorter data
                // returns false without raising UnpackData. With no subscriber it returns true for
                // any length.
                if (unpackDataEvent.RealLen < 5) { return false; }
                UnpackData(this, unpackDataEvent);
            }
            return true;
        }

        // send command again when receiving no reply
        public abstract bool ReSendMessage();

        /// <summary>
        /// Baud rate of the channel; the socket handler returns 0.
        /// </summary>
        public abstract int GetBaudrate();
    }



    //COM port communication class
    public class COMCommHandler:CommHandler
    {
        //serial port
        SerialPort serialPort;
        int baudrate;
        String comName;

        //constructor, initialize, update connData
        public COMCommHandler(ConnData connData)
            :base(connData, false)
        {
            // The as cast yields null for another ConnData type, and the next line then throws
            // NullReferenceException.
            COMConnData com = connData as COMConnData;
            baudrate = com.Baudrate;
            comName = com.PortName;
        }

        // open com port
        public override bool OpenCommPort()
        {
            try
            {
                // 8 data bits, no parity, one stop bit; reads and writes give up after 100 ms.
                serialPort = new SerialPort(comName, baudrate, Parity.None, 8);
                serialPort.StopBits = StopBits.One;
                serialPort.WriteTimeout = 100;//100ms
                serialPort.ReadTimeout = 100;
                serialPort.Open();
            }
            catch (Exception e)
            {
                Debug.WriteLine("Open Comm Error " + e.Message);
                return false;
            }
            // Base counting and ResetComBuffer run only when Open succeeded.
            return base.OpenCommPort();
        }
        //close com port
        public override bool CloseCommPort()
        {
            // Closing an unopened port is skipped, but the counter is still decremented.
            if ((serialPort != null) && (serialPort.IsOpen))
            {
                try
                {
                    serialPort.Close();
                }
                catch (System.IO.IOException e)
                {
                    Debug.WriteLine("CommHandler.cs CloseCommPort():" + e.Message);
                }
            }
            return base.CloseCommPort();
        }
        //send message ，in CommHandler, set longest timeout
        public override bool SendMessage(bool sendConnData)
        {
            // Packs first, then writes exactly RealLen bytes of the freshly filled buffer.
            base.SendMessage(sendConnData);
            try
            {
                serialPort.Write(sendBuff, 0, packDataEvent.RealLen);
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine("CommHandler.cs SendMessage:" + e.Message);
                return false;
            }
        }
        // resend - avoid timeout
        public override bool ReSendMessage()
        {
            try
            {
                // Writes the same buffer and length as the last SendMessage without raising
                // PackData, so the same packet, commands included, goes out again.
                serialPort.Write(sendBuff, 0, packDataEvent.RealLen);
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine("CommHandler.cs ReSendMessage:" + e.Message);
                return false;
            }
        }
        //receive message

        public override bool ReceiveMessage()
        {
            // A closed port returns false at once, which the caller counts as a missed reply.
            if (!serialPort.IsOpen)
            {
                return false;
            }

            try
            {
                // 第一次受信、长度不定

                // first receive byte 
                int received = serialPort.BytesToRead;

                // Counts one-millisecond polls; up to 500 are spent waiting for the five-byte
                // minimum.
                int errcnt = 0;

                // wait for min 5 bytes 
                while ((received < 5) && (errcnt < 500))
                {
                    Thread.Sleep(1);
                    received = serialPort.BytesToRead;
                    errcnt++;
                }
                // With fewer bytes, RealLen is set to that count below and the base rejects it, so
                // the call returns false.
                if (received < 5)
                {
                    Debug.WriteLine("error len");
                }
                else
                {
                    // A reply that is already longer than the buffer is read in part here; the
                    // rest is read below, once the buffer has grown.
                    received = serialPort.Read(rcvBuff, 0, Math.Min(received, rcvBuff.Length));
                    // Declared packet length from bytes 1 and 2, used as the target for the rest
                    // of the read.
                    UInt16 len = BitConverter.ToUInt16(rcvBuff, 1);
                    byte[] buff = new byte[received];
                    Array.Copy(rcvBuff, buff, received);

                    int tmpReceived = 0;
                    int lastReceived = 0;
                    // wait for message receive end
                    errcnt = 0;
                    // Keeps polling while the declared length isn't reached; ten stalled polls in
                    // a row end the wait.
                    while (len > received && errcnt < 10)
                    {
                        // Doubles the buffer until the declared length fits and wraps it in a new
                        // PackageDataEvent, since the old event still points at the old array.
                        while (len > rcvBuff.Length)
                        {
                            byte[] pRcvBuf = new byte[rcvBuff.Length * 2];
                            System.Array.Copy(rcvBuff, pRcvBuf, rcvBuff.Length);
                            rcvBuff = pRcvBuf;
                            unpackDataEvent = new PackageDataEvent(rcvBuff);
                        }
                        // wait until timeout to check 
                        Thread.Sleep(1);

                        // received length
                        tmpReceived = serialPort.BytesToRead;

                        // No pending bytes, or a pending count equal to the last poll, counts as a
                        // stall.
                        if (tmpReceived == 0) // nothing received
                        {
                            errcnt++;
                        }
                        else if (tmpReceived != 0 && lastReceived == tmpReceived) // package error
                        {
                            errcnt++;
                        }
                        else // something received
                        {
                            errcnt = 0;
                            // Pending bytes are read only once there are more than 400 or they
                            // complete the packet; smaller amounts stay in the driver buffer and
                            // keep growing. Example: declared 1000 with 64 read, pending counts of
                            // 150, 300, 450 lead to one read of 450 on the third poll.
                            if (tmpReceived > 400 || (received + tmpReceived) >= len)
                            {
                                serialPort.Read(rcvBuff, received, tmpReceived);
                                received += tmpReceived;
                            }
                        }
                        lastReceived = tmpReceived;
                    }
                    // On a stall with bytes still pending, they are read into the buffer after the
                    // received ones.
                    if (errcnt >= 10 && tmpReceived>0)
                    {
                        serialPort.Read(rcvBuff, received, tmpReceived);
                    }
                }
                // The length passed on is the count read so far, which UnPackDataHdl compares
                // against the declared length.
                unpackDataEvent.RealLen = received;
                return base.ReceiveMessage();

            }
            catch (Exception e)
            {
                // Read errors, including timeouts and exceptions thrown by the unpack subscriber,
                // end as false.
                Debug.WriteLine("CommHandler.cs ReceiveMessage:" + e.Message);
                return false;
            }
        }

        public override int GetBaudrate() { return baudrate; }
    }

    /// <summary>
    /// Socket communication
    /// </summary>
    public class SocketCommHandler : CommHandler
    {
        // Socket IP
        string sockIP;
        // Socket port
        int sockPort;

        Socket clientsocket;

        //constructor, initialize, update connData
        public SocketCommHandler(ConnData connData)
            :base(connData, false)
        {
            // As in the serial handler, a ConnData of another type makes the next line throw
            // NullReferenceException.
            SocketConnData socket = connData as SocketConnData;
            sockIP = socket.IP;
            sockPort = socket.Port;
        }
        //constructor, initialize, update connData
        public SocketCommHandler(ConnData connData, bool test)
            : base(connData, test)
        {
            SocketConnData socket = connData as SocketConnData;
            sockIP = socket.IP;
            sockPort = socket.Port;
        }
        // open socket port and connect
        public override bool OpenCommPort()
        {
            try
            {
                // IPv4 TCP; Connect blocks until connected or failed, and failure returns false
                // without touching the counter.
                clientsocket = new Socket(AddressFamily.InterNetwork,
                     SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint point = new IPEndPoint(IPAddress.Parse(sockIP), sockPort);
                clientsocket.Connect(point);
                Debug.WriteLine("Socket Connected");
            }
            catch (Exception e)
            {
                Debug.WriteLine("CommHandler.cs OpenCommPort 343:" + e.Message);
                return false;
            }
            return base.OpenCommPort();
        }
        // close socket port and disconnect
        public override bool CloseCommPort()
        {
            try
            {
                // A socket that is already disconnected is not shut down, but the base still
                // decrements the counter.
                if (clientsocket.Connected)
                {
                    clientsocket.Shutdown(SocketShutdown.Both);
                    clientsocket.Close();

                    Debug.WriteLine("Socket Closed");
                }
                return base.CloseCommPort();
            }
            catch (Exception e)
            {
                Debug.WriteLine("CommHandler.cs CloseCommPort 343:" + e.Message);
                return false;
            }
        }
        // send message
        public override bool SendMessage(bool sendConnData)
        {
            base.SendMessage(sendConnData);
            try
            {
                if (clientsocket.Connected)
                {
                    // Points sendBuff at the packed array before sending, keeping the two in step.
                    sendBuff = packDataEvent.Package;
                    clientsocket.Send(sendBuff, 0, packDataEvent.RealLen, SocketFlags.None);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("CommHandler.cs SendMessage 386 :" + e.Message);
                return false;
            }
        }
        // resend message
        public override bool ReSendMessage()
        {
            try
            {
                if (clientsocket.Connected)
                {
                    sendBuff = packDataEvent.Package;
                    // Resends the last packed bytes without raising PackData.
                    clientsocket.Send(sendBuff, 0, packDataEvent.RealLen, SocketFlags.None);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("CommHandler.cs ReSendMessage 406 :" + e.Message);
                return false;
            }
        }
        // receive message
        public override bool ReceiveMessage()
        {
            try
            {
                // first check how long it is to receive
                int avail = clientsocket.Available;
                // Polls Available up to 1000 times 30 ms apart, about 30 seconds, stopping early
                // on data or disconnection.
                for (int idx = 0; idx < 1000; idx++)
                {
                    if ((avail != 0) || !clientsocket.Connected)
                    {
                        break;
                    }
                    Thread.Sleep(30);
                    avail = clientsocket.Available;
                }
                if (clientsocket.Connected && avail > 0)
                {
                    // A fresh array sized to exactly the pending bytes replaces the receive buffer
                    // each time, and Package is pointed at it so the unpack subscriber sees the
                    // new data.
                    rcvBuff = new byte[avail];
                    // A single Receive call; RealLen is the count it returned, which can be less
                    // than a whole packet if the rest is still in transit.
                    unpackDataEvent.RealLen = clientsocket.Receive(rcvBuff, 0, avail, SocketFlags.None);
                    unpackDataEvent.Package = rcvBuff;
                    Debug.WriteLine("Rx");
                    return base.ReceiveMessage();
                }
                // No data within the wait, or a dropped connection, returns false.
                return false;

            }
            catch(Exception) 
            {
                // Any socket or unpack error is reported as false.
                return false;
            }
        }

        public override int GetBaudrate() { return 0; }

    }
}
