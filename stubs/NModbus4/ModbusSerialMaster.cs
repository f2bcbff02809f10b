// Stand-in for the NModbus4 library (namespaces Modbus.Device and Modbus.IO), which the package
// registry does not serve. It holds only the members ServoTool calls: a Modbus RTU master over a
// System.IO.Ports.SerialPort for functions 03, 06 and 16, with CRC-16/MODBUS, reply checks,
// retries and one transaction at a time on a port.
using System;
using System.IO;
using System.IO.Ports;
using Modbus.IO;

namespace Modbus.Device
{
    public interface IModbusSerialMaster
    {
        ModbusTransport Transport { get; }
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private readonly SerialPort _port;

        private ModbusSerialMaster(SerialPort port)
        {
            _port = port;
            Transport = new ModbusTransport();
        }

        public ModbusTransport Transport { get; }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            if (serialPort == null) throw new ArgumentNullException(nameof(serialPort));
            return new ModbusSerialMaster(serialPort);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            if (numberOfPoints < 1 || numberOfPoints > 125)
                throw new ArgumentOutOfRangeException(nameof(numberOfPoints));
            byte[] pdu = { 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints };
            byte[] reply = Transact(slaveAddress, pdu, numberOfPoints);
            ushort[] values = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                values[i] = (ushort)((reply[3 + 2 * i] << 8) | reply[4 + 2 * i]);
            return values;
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            byte[] pdu = { 6, (byte)(registerAddress >> 8), (byte)registerAddress, (byte)(value >> 8), (byte)value };
            Transact(slaveAddress, pdu, 0);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (data.Length < 1 || data.Length > 123)
                throw new ArgumentOutOfRangeException(nameof(data));
            byte[] pdu = new byte[6 + 2 * data.Length];
            pdu[0] = 16;
            pdu[1] = (byte)(startAddress >> 8);
            pdu[2] = (byte)startAddress;
            pdu[3] = 0;
            pdu[4] = (byte)data.Length;
            pdu[5] = (byte)(2 * data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + 2 * i] = (byte)(data[i] >> 8);
                pdu[7 + 2 * i] = (byte)data[i];
            }
            Transact(slaveAddress, pdu, 0);
        }

        /// <summary>
        /// Sends one request and returns the whole checked reply frame. A timeout or a damaged
        /// reply is retried Transport.Retries times; an exception reply is thrown at once.
        /// Transactions on one port never overlap, whichever master or thread starts them.
        /// </summary>
        private byte[] Transact(byte slave, byte[] pdu, int readCount)
        {
            byte[] request = new byte[pdu.Length + 3];
            request[0] = slave;
            Array.Copy(pdu, 0, request, 1, pdu.Length);
            AppendCrc(request);

            lock (_port)
            {
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        _port.DiscardInBuffer();
                        _port.Write(request, 0, request.Length);
                        return ReadReply(request, readCount);
                    }
                    catch (Exception ex) when ((ex is TimeoutException || ex is IOException) && attempt < Transport.Retries)
                    {
                    }
                }
            }
        }

        private byte[] ReadReply(byte[] request, int readCount)
        {
            byte function = request[1];
            byte[] head = ReadExactly(2, 0, null);
            if (head[0] != request[0])
                throw new IOException($"Modbus reply from unit {head[0]}, expected {request[0]}.");
            if (head[1] == (function | 0x80))
            {
                byte[] error = ReadExactly(3, 2, head);
                CheckCrc(error);
                // An exception reply surfaces here as an InvalidOperationException carrying the
                // function and exception code, whereas NModbus4 throws its own SlaveException for
                // such replies, so callers that catch SlaveException will not see this one.
                throw new InvalidOperationException($"Modbus exception reply: function {function}, exception code {error[2]}.");
            }
            if (head[1] != function)
                throw new IOException($"Modbus reply with function {head[1]}, expected {function}.");

            byte[] reply;
            if (function == 3)
            {
                byte[] withCount = ReadExactly(1, 2, head);
                if (withCount[2] != 2 * readCount)
                    throw new IOException($"Modbus reply holds {withCount[2]} bytes, expected {2 * readCount}.");
                reply = ReadExactly(withCount[2] + 2, 3, withCount);
            }
            else
            {
                reply = ReadExactly(6, 2, head);
            }
            CheckCrc(reply);
            if (function != 3)
            {
                for (int i = 2; i < 6; i++)
                    if (reply[i] != request[i])
                        throw new IOException("Modbus write reply does not echo the request.");
            }
            return reply;
        }

        /// <summary>
        /// Reads count more bytes after the first have bytes of frame; the port's ReadTimeout
        /// ends the wait with a TimeoutException.
        /// </summary>
        private byte[] ReadExactly(int count, int have, byte[] frame)
        {
            byte[] buffer = new byte[have + count];
            if (frame != null) Array.Copy(frame, buffer, have);
            int got = have;
            while (got < buffer.Length)
                got += _port.Read(buffer, got, buffer.Length - got);
            return buffer;
        }

        private static void CheckCrc(byte[] frame)
        {
            ushort crc = Crc16(frame, frame.Length - 2);
            if (frame[frame.Length - 2] != (byte)crc || frame[frame.Length - 1] != (byte)(crc >> 8))
                throw new IOException("Modbus reply with a bad CRC.");
        }

        private static void AppendCrc(byte[] frame)
        {
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>CRC-16/MODBUS: polynomial 0xA001 reflected, initial 0xFFFF, low byte sent first.</summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
