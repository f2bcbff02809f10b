// Stand-in for NModbus4's Modbus.IO.ModbusTransport: only the retry count ServoTool sets.
namespace Modbus.IO
{
    public class ModbusTransport
    {
        /// <summary>How many times a request that timed out or got a damaged reply is sent again.</summary>
        public int Retries { get; set; } = 3;
    }
}
