/*
 * Carries one packet between the communication handlers and the protocol layer: the byte array by
 * reference, the count of valid bytes in it, a connection-test flag and an error code set when a
 * reply reports an error.
 */
using System;

namespace GaldeVik.Communication
{
    /// <summary>
    /// 数据包事件
    /// </summary>
    public class PackageDataEvent:EventArgs
    {
        private byte[] package;
        private int realLen;

        private bool isConnTest = false;

        /// <summary>
        /// 包中数据
        /// </summary>
        public byte[] Package
        {
            get { return package; }
            set { package = value; }
        }

        /// <summary>
        /// 有效数据长度
        /// </summary>
        public int RealLen
        {
            get { return realLen; }
            set { realLen = value; }
        }

        /// <summary>
        /// 是否为连接测试
        /// </summary>
        public bool IsConnTest
        {
            get { return isConnTest; }
            set { isConnTest = value; }
        }

        /// <summary>
        /// Set by the unpack handler from an error reply and read by Communicator; nothing in this
        /// class resets it.
        /// </summary>
        public Protocol.ErrorComm ErrorCommId = Protocol.ErrorComm.None;

        /// <summary>
        /// Stores the reference without copying, so writes through Package change the caller's
        /// buffer.
        /// </summary>
        public PackageDataEvent(byte[] packData)
        {
            package = packData;
        }
    }

}
