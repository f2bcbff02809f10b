/*
 * Base of every reply decoder. UnPackDataHdl hands Interpret one item with its head: byte 0 the id,
 * bytes 1-2 the data length (low byte first), then the data.
 */
namespace GaldeVik.Protocol
{
    public abstract class ProtocolFeedback
    {
        /// <summary>
        /// Id of the last item this decoder took.
        /// </summary>
        protected byte fucCode;

        /// <summary>
        /// True when data holds at least an item head and its id is the one expected.
        /// </summary>
        protected bool CheckData(byte[] data, byte id)
        {
            return data != null && data.Length >= 3 && data[0] == id;
        }

        public abstract bool Interpret(byte[] data);
    }
}
