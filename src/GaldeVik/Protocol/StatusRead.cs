/*
 * Turns the protocol manager's live status feedback into values for the UI. StatusRead reads the
 * shared FbkReadStatus object on every property get, so callers always see the latest values. The
 * DI, DO and StatusWord402 getters rebuild one reused object per call from the raw word, so an
 * earlier reference changes on the next get.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GaldeVik.Protocol
{
    public class StatusWord402
    {
        public bool IsReady;
        public bool SwitchOn;
        public bool OP;

        public bool Fault;

        public uint RawStatusWord;


        /// <summary>
        /// Decodes the raw word. Fault forces ready and operation off; otherwise operation implies
        /// ready, and either of bits 0x41 alone means ready. Switch-on is decoded separately. For
        /// example, 0x27 gives no fault, operation and ready true, switch-on false; 0x40 gives
        /// ready only.
        /// </summary>
        public void SetValues(uint status_)
        {
            RawStatusWord = status_;

            if ((status_ & 0x08) == 0x08) // Fault state
            {
                Fault = true;
                IsReady = false;
                OP = false;
            }
            else
            {
                Fault = false;
                if ((status_ & 0x04) == 0x04)// Operation enable
                {
                    OP = true;
                    IsReady = true;
                }
                else
                {
                    OP = false;
                    if ((status_ & 0x41) != 0)
                    {
                        IsReady = true;
                    }
                    else
                        IsReady = false;
                }

            }
            if ((status_ & 0x10) == 0x10)// Switch On
            {
                SwitchOn = true;
            }
            else
                SwitchOn = false;
        }

    }


    public class DIDO
    {
        /// <summary>
        /// Bit n of the byte goes to IO[n]. For example, 0x05 sets IO[0] and IO[2] and clears the
        /// rest.
        /// </summary>
        public void SetValue(byte io)
        {
            IO[0] = (io & 0x1) > 0;
            IO[1] = (io & 0x2) > 0;
            IO[2] = (io & 0x4) > 0;
            IO[3] = (io & 0x8) > 0;
            IO[4] = (io & 0x10) > 0;
            IO[5] = (io & 0x20) > 0;
            IO[6] = (io & 0x40) > 0;
            IO[7] = (io & 0x80) > 0;
        }

        public  bool[] IO = new bool[8];
    }


    public class StatusRead
    {
        /// <summary>
        /// Holds a reference to the manager's feedback object, so values update without any copy.
        /// </summary>
        private FbkReadStatus readstatus;
        public float Showoverflow { get { return readstatus.OverFlow; } }
        public float Showtime { get { return readstatus.OverTime; } }
        public float ShowFrequency1 { get { return readstatus.Frequency1; } }
        public float ShowFrequency2 { get { return readstatus.Frequency2; } }
        public float ShowInteriaRatio { get { return readstatus.InteriaRatio; } }
        public float ShowTuneStep { get { return readstatus.TuneStep; } }
        public float ShowStiff { get { return readstatus.Stiff; } }
        public bool Enable { get { return readstatus.StatWord.Enable; } }
        public float ShowSetRPM { get { return readstatus.SetRPM; } }
        public float ShowMotorRPM { get { return readstatus.ActualRPM; } }
        public float ShowOutA { get { return readstatus.OutA; } }
        public float ShowOutV { get { return readstatus.OutV; } }
        public uint ShowNodeNum { get { return readstatus.NodeNum; } }
        public float ShowBusbarV { get { return readstatus.BusbarV; } }
        public float ShowAI0 { get { return readstatus.AI0; } }
        public float ShowAI1 { get { return readstatus.AI1; } }
        public float ShowAO1 { get { return readstatus.AO1; } }
        public uint ControlWord { get { return readstatus.ControlWord; } }
        public float ServoTemp { get { return readstatus.ServoTemp; } }
        public float ShowPowerOut { get { return readstatus.PowerOut; } }
        /// <summary>
        /// Each get overwrites the shared instance with current bits.
        /// </summary>
        public DIDO DI { get { di.SetValue(readstatus.DI); return di; } }
        public DIDO DO { get { dO.SetValue(readstatus.DO); return dO; } }
        StatusWord402 statusWord402 = new StatusWord402();
        public StatusWord402 StatusWord402 { get {statusWord402.SetValues(readstatus.StatusWord);return statusWord402; } }
        public int ShowEncoder { get {return readstatus.EncoderInc; } }
        public bool SaveParaNotToE2 { get { return readstatus.StatWord.SaveParaNotToE2; } }
        public bool Error { get { return readstatus.StatWord.Error; } }
        public bool Emergency { get { return readstatus.StatWord.Emergency; } }
        public bool SelfLearning { get { return readstatus.StatWord.Selflearn; } }
        public int TargetPos { get { return readstatus.TargetPos; } }
        public int ActPos { get { return readstatus.ActPos; } }
        public float TargetTorq { get { return readstatus.TargetTorq; } }
        public float ActTorq { get { return readstatus.ActTorq; } }

        public int Probe1Pos { get { return readstatus.Probe1Pos; } }
        public int Probe2Pos { get { return readstatus.Probe2Pos; } }

        public byte ModeOfOperation { get { return readstatus.ModeOperation; } }


        DIDO di = new DIDO();
        DIDO dO = new DIDO();

        public StatusRead(ProtocolManager prtMng)
        {
            readstatus = prtMng.feedbackData.fb_ReadStatus;

        }

        /// <summary>
        /// Null or empty frames are ignored.
        /// </summary>
        public void ReadStatus(object sender, SimpleEventArgs<List<byte>> e)
        {
            if (e.Arg == null || e.Arg.Count == 0)
            {
                return;
            }
            if (e.Arg.Contains(0x22))  
            {

            }
        }


    }
}
