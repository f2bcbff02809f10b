/*
 * Sends the control commands of the running and tuning pages. One control word is kept on the
 * shared write-control command: WriteCommand sets or clears the bit of a ControlCommand (bit n for
 * value n) and queues the command, so several calls in a row go out together in the next packet
 * with the set-points last given. The self-learning option goes in its own command.
 */
namespace GaldeVik.Protocol
{
    public class CommandSend
    {
        private ProtocolCmdFactory prtCMD;

        public CommandSend(ProtocolManager ptclMng)
        {
            prtCMD = ptclMng.cmdData;
        }

        public void WriteCommand(ControlCommand cmd, bool isOn)
        {
            if (isOn)
                prtCMD.cmdWriteControl.ControlWord |= (1u << (int)cmd);
            else
                prtCMD.cmdWriteControl.ControlWord &= ~(1u << (int)cmd);
            prtCMD.Add(prtCMD.cmdWriteControl);
        }

        /// <summary>
        /// Velocity in percent of the motor's rated speed.
        /// </summary>
        public void WriteVelocity(float velocity)
        {
            prtCMD.cmdWriteControl.Velocity = velocity;
            prtCMD.Add(prtCMD.cmdWriteControl);
        }

        /// <summary>
        /// Move length in revolutions.
        /// </summary>
        public void WritePosition(float position)
        {
            prtCMD.cmdWriteControl.Position = position;
            prtCMD.Add(prtCMD.cmdWriteControl);
        }

        public void WriteTorque(float torque)
        {
            prtCMD.cmdWriteControl.Torque = torque;
            prtCMD.Add(prtCMD.cmdWriteControl);
        }

        public void WriteSelflearningOption(int option)
        {
            prtCMD.cmdWriteSelfLearningOpt.Option = option;
            prtCMD.Add(prtCMD.cmdWriteSelfLearningOpt);
        }
    }
}
