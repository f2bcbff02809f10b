/*
 * Holds the settings for one connection, serial port name and baud rate or IPv4 address and port,
 * plus a display name, type and node index. The abstract base carries the shared fields and
 * XmlInclude attributes, so a list typed as ConnData can be saved and loaded with XmlSerializer.
 * Each subclass sets its ConnectType in its constructors, and CommHandler subclasses read these
 * values when constructed.
 */
using System;
using System.Xml.Serialization;


namespace GaldeVik.Communication
{
    /// <summary>
    /// XmlInclude names the two concrete types so XmlSerializer can write and read them where a
    /// ConnData is expected.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(COMConnData))]
    [XmlInclude(typeof(SocketConnData))]
    public abstract class ConnData
    {
        public const string DEFAULT_CONNECTION_NAME = "New Connection ";

        //连接名称
        protected string connName;

        //连接类型
        protected ConnectType connType;

        //节点索引
        protected byte nodeIndex;

        /// <summary>
        /// Subclasses must pass a node index; their parameterless constructors give 1 for serial
        /// and 2 for socket.
        /// </summary>
        public ConnData(byte ind)
        {
            nodeIndex = ind;
        }

        public string ConnName
        {
            get { return connName; }
            set { connName = value; }
        }

        public ConnectType ConnType
        {
            get { return connType; }
            set { connType = value; }
        }

        public byte NodeIndex
        {
            get { return nodeIndex; }
            set { nodeIndex = value; }
        }

        public override string ToString()
        {
            // Example: name "Drive", COM type, node 1, port COM3 at 115200 gives "Drive:   COM,
            // 1,  COM3,  115200".
            string conStr = connName + ":   " + connType.ToString()+",  "+nodeIndex.ToString()+",  ";
            return conStr;
        }
    }
    /// <summary>
    /// com连接数据
    /// </summary>
    [Serializable]
    public class COMConnData: ConnData
    {
        private const int baudrateDefault_USB = 0x800000;      //机器最大波特率，USB 连接时有效，也可以当COM连接时使用
        private const int baudrateDefault_COM = 921600;      //机器最大波特率，USB 连接时有效，也可以当COM连接时使用
        private const bool m_isCOMport = false;     
        private const string comNameDefault = "COM1";

        //端口名称
        private string portName;
        //波特率
        private int baudrate;


        /// <summary>
        /// 端口名称
        /// </summary>
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        /// <summary>
        /// 波特率
        /// </summary>
        public int Baudrate
        {
            get { return baudrate; }
            set { baudrate = value; }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before setting
        /// its properties.
        /// </summary>
        public COMConnData()
            : base(1)
        {
            portName = comNameDefault;
            //是否为COM连接
            bool isCOMport = m_isCOMport;
            // The default rate is 0x800000, that is 8388608.
            baudrate = baudrateDefault_USB;

            connType = ConnectType.COM;
        }
        //构造函数
        public COMConnData(string com, int bdrate, byte ind)
            : base(ind)
        {
            portName = com;
            baudrate = bdrate;

            connType = ConnectType.COM;
        }

        public override string ToString()
        {
            string comStr = portName + ",  " + baudrate.ToString();
            return base.ToString() + comStr;
        }
    }

    [Serializable]
    public class SocketConnData : ConnData
    {
        private const string IPDefault = "192.168.0.8";
        private const int portDefault = 6789;

        private string ipAddr;
        private int port;


        /// <summary>
        /// IP地址
        /// </summary>
        public string IP 
        {
            get { return ipAddr; } 
            set { ipAddr = value; } 
        }
        /// <summary>
        /// 端口
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        /// <summary>
        /// Parameterless for XmlSerializer, like the serial one; the node index defaults to 2.
        /// </summary>
        public SocketConnData()
            : base(2)
        {
            ipAddr = IPDefault;
            port = portDefault;

            connType = ConnectType.Socket;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ip">ip地址</param>
        /// <param name="pt">端口</param>
        /// <param name="ind">节点索引</param>
        public SocketConnData(string ip, int pt, byte ind)
            : base(ind)
        {
            ipAddr = ip;
            port = pt;

            connType = ConnectType.Socket;
        }

        public override string ToString()
        {
            string sockStr = ipAddr + ",  " + port.ToString();
            return base.ToString() + sockStr;
        }
    }
}
