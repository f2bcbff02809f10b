/*
 * Builds and owns the link to the drive. Start picks a serial or socket handler from the selected
 * connection data and wraps it in a Communicator. It then attaches the protocol's pack, unpack and
 * reset handlers, which must first be registered through ConnectCommHandler. Start and close
 * notifications from the communicator are passed on through ComLayerStartEventHdl and
 * ComLayerCloseEventHdl, and on close any running sampling is stopped first.
 */
using GaldeVik.Communication;
using GaldeVik.Protocol;
using System;
using System.IO.Ports;

namespace GaldeVik.ProtocolUpLayer
{
    public class CommLayerMan
    {
        public readonly int ServoBuffLen = 2000;
        private CommHandler commHandler;
        private Communicator communicator;
        private ConnData selectedConnItem;
        public event EventHandler ComLayerCloseEventHdl;
        public event EventHandler ComLayerStartEventHdl;
        private EventHandler packHandler;
        private EventHandler unpackHandler;
        private EventHandler resetComm;

        public ConnData CurConnData
        {
            get { return selectedConnItem; }
            set { selectedConnItem = value; }
        }

        public ErrorComm ErrorCommId
        {
            // Usable only after Start has created the communicator.
            get { return communicator.ErrorComm; }
        }

        public bool IsConnect
        {
            get
            {
                if (communicator == null)
                    return false;
                // Any status other than the enum's default value counts as connected.
                return communicator.CommStatus != default(CommStat);
            }
        }

        public bool CanConnect
        {
            get
            {                
                // Returns true only when the selected connection's port name is among the serial
                // ports the system reports right now.
                if (selectedConnItem is COMConnData)
                {
                    string[] serialArray = SerialPort.GetPortNames();
                    foreach (var item in serialArray)
                    {
                        if ((selectedConnItem as COMConnData).PortName == item)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public CommLayerMan()
        {
        }

        public void ResetCommLayer()
        {
            // With the selection cleared, later calls to Start() return without doing anything
            // until new connection data is given.
            selectedConnItem = null;
        }
        public void ConnectCommHandler(EventHandler packHandler_, EventHandler unpackHandler_,EventHandler resetComm_)
        {
            this.packHandler = packHandler_;
            this.unpackHandler = unpackHandler_;
            this.resetComm = resetComm_;
        }

        /// <summary>
        /// Replaces the stored selection before starting.
        /// </summary>
        public void Start(ConnData connData)
        {
            selectedConnItem = connData;
            Start();
        }
        /***************************************************************************************************
        * FunctionName   : Start
        * Description    : start communication layer
        ***************************************************************************************************/
        public void Start()
        {
            // With no selection, no handler or communicator is created.
            if (selectedConnItem == null)
                return;

            switch (selectedConnItem.ConnType)
            {
                case ConnectType.COM:
                    commHandler = new COMCommHandler(this.selectedConnItem);
                    break;
                case ConnectType.Socket:
                    commHandler = new SocketCommHandler(this.selectedConnItem);
                    break;
                case ConnectType.USB:
                    // USB and Other types throw before any communicator is created.
                    throw new Exception("USB not implement");
                case ConnectType.Other:
                    throw new Exception("Communcation not implement");
            }
            communicator = new Communicator(commHandler);
            communicator.ComStartEventHdl += CommunicationStartEvent;
            communicator.ComCloseEventHdl += CommunicationCloseEvent;
            // These are the delegates stored by ConnectCommHandler, so that call has to come
            // before Start.
            commHandler.PackData += new EventHandler(packHandler);
            commHandler.UnpackData += new EventHandler(unpackHandler);
            commHandler.ResetComBuffer += new EventHandler(resetComm);
            try
            {
                // All handlers are attached before communication starts.
                communicator.StartComm();
            }
            catch (Exception ex)
            {
                // Rethrows with the original message appended to the text.
                throw new Exception("Communication thread failed to open - " + ex.Message);
            }
        }

        public void StopComm()
        {
            // Does nothing before the first Start.
            if (communicator != null)
                communicator.CloseComm();
        }

        public int GetBaudrate()
        {
           // Needs Start to have created commHandler.
           return commHandler.GetBaudrate();
        }

        private void CommunicationCloseEvent(object sender, EventArgs e)
        {
            if (ComLayerCloseEventHdl != null)
            {
                // Sampling is stopped only when something has subscribed to the close event, and
                // always before those subscribers run.
                if (App.ProtocolUpLayerMan1.channelCtrl.IsSampling)
                {
                    App.ProtocolUpLayerMan1.channelCtrl.StopSampleCmd();
                }
                ComLayerCloseEventHdl(sender, e);
            }
        }

        private void CommunicationStartEvent(object sender, EventArgs e)
        {
            if (ComLayerStartEventHdl != null)
            {
                ComLayerStartEventHdl(sender, e);
            }
        }

        public void SetFastCycle(bool isFast)
        {
            try
            {
                // Any exception is discarded, so a call made before Start has no effect.
                communicator.SetFastCycle(isFast);
            }
            catch (Exception)
            {
            }
        }
    }
}
