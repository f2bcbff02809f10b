/*
 * Decodes the drive's status reply into live readings: speed, current, voltage, analog I/O,
 * temperature, digital I/O, control and status words, power, encoder, position, torque, probe and
 * auto-tune values. Interpret reads each value from a fixed byte offset once CheckData accepts the
 * frame, and scales each raw integer by a fixed divisor. The properties return what the last
 * decode stored. Fields are never reset, so a decode that fails partway leaves new values mixed
 * with old ones.
 */
using System;

namespace GaldeVik.Protocol
{
    /// <summary>
    /// 反馈读取状态信息
    /// </summary>
    public class FbkReadStatus : ProtocolFeedback
    {
        /// <summary>
        /// Auto-tune values are taken from the tail of the frame. tunestep and stiff come from
        /// single bytes, and interiaratio and both frequencies come from signed 16-bit words, all
        /// with no scaling.
        /// </summary>
        private float overflow;
        private float time;
        private float interiaratio;
        private float tunestep;
        private float stiff;
        private float frequency1;
        private float frequency2;

        public float OverFlow { get { return overflow; } }
        public float OverTime { get { return time; } }
        public float Frequency1 { get { return frequency1; } }
        public float Frequency2 { get { return frequency2; } }
        public float InteriaRatio { get { return interiaratio; } }
        public float TuneStep { get { return tunestep; } }
        public float Stiff { get { return stiff; } }
        private float setRPM;
        public float SetRPM
        {
            get { return setRPM; }
        }

        private float actualRPM;
        public float ActualRPM
        {
            get { return actualRPM; }
        }


        private UInt32 nodeNum;
        public UInt32 NodeNum
        {
            get { return nodeNum; }
        }


        private float outA;
        public float OutA
        {
            get { return outA; }
        }

        private float outV;
        public float OutV
        {
            get { return outV; }
        }

        private float busbarV;
        public float BusbarV
        {
            get { return busbarV; }
        }

        private float ai0;
        public float AI0
        {
            get { return ai0; }
        }

        private float ai1;
        public float AI1
        {
            get { return ai1; }
        }

        private float ao1;
        public float AO1
        {
            get { return ao1; }
        }

        private uint controlWord;
        public uint ControlWord
        {
            get { return controlWord; }
        }

        private float servoTemp;
        public float ServoTemp
        {
            get { return servoTemp; }
        }

        private byte dI;
        public byte DI
        {
            get { return dI; }
            set { dI = value; }
        }

        private byte dO;
        public byte DO
        {
            get { return dO; }
            set { dO = value; }
        }

        /// <summary>
        /// 状态字
        /// </summary>
        private uint statusWord;
        public uint StatusWord
        {
            get { return statusWord; }
            set { statusWord = value; }
        }


        #region 增加取电功率和编码器反馈增量位置
        /// <summary>
        /// 输出功率
        /// </summary>
        private float powerOut;
        public float PowerOut
        {
            get { return powerOut; }
        }

        /// <summary>
        /// 编码器反馈增量位置
        /// </summary>
        private int encoderInc;
        public int EncoderInc
        {
            get { return encoderInc; }
        }        

		/// <summary>
        /// 功率因素
        /// </summary>
        public float PowerFactor
        {
            get { return encoderInc; }
        }

        #endregion

        #region 增加状态信息
        /// <summary>
        /// 状态信息
        /// </summary>
        private StatusWd statWord;
        public StatusWd StatWord
        {
            get { return statWord; }
        }

        private int targetPos;
        public int TargetPos
        {
            get { return targetPos; }
        }

        private int actPos;
        public int ActPos
        {
            get { return actPos; }
        }
        private float targetTorq;
        public float TargetTorq
        {
            get { return targetTorq; }
        }
        private float actTorq;
        public float ActTorq
        {
            get { return actTorq; }
        }

        private int probe1Pos;
        public int Probe1Pos
        {
            get { return probe1Pos; }
        }

        private int probe2Pos;
        public int Probe2Pos
        {
            get { return probe2Pos; }
        }

        private byte modeOperation;
        public byte ModeOperation
        {
            get { return modeOperation; }
        }


        #endregion

        /// <summary>
        ///  解析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Interpret(byte[] data)
        {
            try
            {
                // CheckData is called with 34. When it rejects the frame, nothing is assigned and
                // false is returned.
                if (!CheckData(data, 34))
                {
                    return false;
                }
                fucCode = data[0];
                // The raw signed speed is doubled and then divided by 10. For example, raw 1500
                // gives 1500 * 2 / 10 = 300.0. The multiply is done in int before the float
                // divide, so no Int16 value can overflow it.
                setRPM = BitConverter.ToInt16(data, 3) * 2 / 10.0f; //设定转速
                actualRPM = BitConverter.ToInt16(data, 5) * 2/ 10.0f; //实际转速
                // BitConverter reads in host byte order, which is little-endian on the usual
                // x86/x64 machines that run .NET Framework. This holds for every multi-byte field
                // below.
                nodeNum = BitConverter.ToUInt16(data, 7);
                outA = BitConverter.ToInt16(data, 9) / 10.0f;
                outV = BitConverter.ToInt16(data, 11) / 10.0f;
                // The bus voltage is stored as the raw signed word, with no divisor.
                busbarV = BitConverter.ToInt16(data, 13);
                // Analog inputs carry two decimals. For example, raw -512 gives -5.12.
                ai0 = BitConverter.ToInt16(data, 15) / 100.0f; //模拟量输入
                ai1 = BitConverter.ToInt16(data, 17) / 100.0f;
                controlWord = BitConverter.ToUInt16(data, 19);
                servoTemp = BitConverter.ToInt16(data, 21) / 10.0f;
                // Digital input and output states are copied as raw bytes.
                dI = data[23];
                dO = data[24];
                statusWord = BitConverter.ToUInt16(data, 25);

                #region 增加取电功率和编码器反馈增量位置
                // Output power is divided by 100. encoderInc takes the four bytes 29 to 32, which
                // is why the flags start at byte 33.
                powerOut = (BitConverter.ToInt16(data, 27)) / 100.0f;  //输出功率
                encoderInc = BitConverter.ToInt32(data, 29);    //编码器反馈增量位置

                #endregion

                #region 增加状态字
                // Byte 33 holds eight mode flags, from bit 0 (Forward) to bit 7 (TorqCtrl). For
                // example, 0x45 sets Forward, Enable and VelCtrl and clears the rest.
                byte stat = data[33];
                statWord.Forward = ((stat & 0x01) != 0);
                statWord.Backward=((stat & 0x02) != 0);
                statWord.Enable=((stat & 0x04) != 0);
                statWord.Error=((stat & 0x08) != 0);
                statWord.Selflearn=((stat & 0x10) != 0);
                statWord.PosCtrl=((stat & 0x20) != 0);
                statWord.VelCtrl=((stat & 0x40) != 0);
                statWord.TorqCtrl=((stat & 0x80) != 0);
                // Only bit 0 (Emergency) and bit 7 (SaveParaNotToE2) of byte 34 are read. Bits 1
                // to 6 are ignored.
                stat = data[34];
                statWord.Emergency=((stat & 0x01) != 0);
                statWord.SaveParaNotToE2=((stat & 0x80) != 0);
                

                // Target and actual positions are raw signed 32-bit counts at bytes 35 and 39.
                targetPos = BitConverter.ToInt32(data, 35);
                actPos = BitConverter.ToInt32(data, 39);
                // Torques carry three decimals. For example, raw 1500 gives 1.5.
                targetTorq = BitConverter.ToInt16(data, 43) / 1000.0f;
                actTorq = BitConverter.ToInt16(data, 45) / 1000.0f;

                probe1Pos = BitConverter.ToInt32(data,47);
                probe2Pos = BitConverter.ToInt32(data,51);
                modeOperation = data[55];

                // ao1 uses bytes 56 and 57, and the tune values use bytes 68 to 75, so the frame
                // must be at least 76 bytes long. A shorter frame makes a read throw, and the
                // catch returns false.
                ao1 = BitConverter.ToInt16(data, 56) / 100.0f;   //模拟量输出ao1                
                tunestep = data[68];
                stiff = data[69];
                interiaratio = BitConverter.ToInt16(data,70);
                frequency1 = BitConverter.ToInt16(data, 72);
                frequency2 = BitConverter.ToInt16(data, 74);

                #endregion
				                
                return true;
            }
            catch (Exception )
            {                
                // Any read past the end of the frame lands here. The fields assigned before the
                // throw keep their new values.
                return false;
            }
        }
    }
}
