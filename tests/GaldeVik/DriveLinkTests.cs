/*
 * Integration tests that run the drive protocol stack against a scripted drive and check what is
 * sent and decoded. Most tests start a FakeDrive on loopback, open a Link to it, give the drive
 * per-id reply functions, and then queue commands or wait for reply ids before reading the
 * protocol manager's feedback data. The drive keeps the data of the last request per id in Got and
 * counts requests in Count, so tests can also check outgoing bytes. Two tests drive the parser or
 * packer directly without a connection, and the last one uses a pseudo-terminal in place of a
 * serial port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GaldeVik.Communication;
using GaldeVik.GeneralService;
using GaldeVik.Protocol;
using Xunit;

namespace GaldeVik.Tests
{
    public class DriveLinkTests
    {
        /// <summary>
        /// Concatenates fields in the wire layout the fake drive uses: a byte gives one byte,
        /// ushort and int give their BitConverter bytes (machine order), a string gives its ASCII
        /// bytes, and anything else must already be a byte[] or the cast throws. For example,
        /// Bytes((ushort)2, (byte)7) on a little-endian machine gives {2, 0, 7}; a short or float
        /// argument is not matched and throws.
        /// </summary>
        static byte[] Bytes(params object[] fields) => fields.SelectMany(f =>
            f is byte b ? new[] { b } : f is ushort u ? BitConverter.GetBytes(u) : f is int i ? BitConverter.GetBytes(i)
            : f is string s ? Encoding.ASCII.GetBytes(s) : (byte[])f).ToArray();

        [Fact]
        public void Connect_reads_version_and_cpu_id_first_on_the_connections_node()
        {
            using var drive = new FakeDrive();
            using var link = new Link(drive, node: 3);
            // The drive answers version, CPU id, status and alarm polling by default, so once the
            // CPU id reply has come the version reply and CPU id can be read from the manager.
            Assert.True(link.WaitFor(CommandManual.id_readCPUId));
            string text = "";
            ServoVersion version = new ServoVersion();
            version.InitFromServo(link.Pm.GetVersionInfo(ref text));
            Assert.Equal("1.2.3(2.1.5)", version.VersionStr);
            Assert.Equal("GV test", text);
            Assert.Equal(0xC0FFEEu, link.Pm.GetCPU_ID());
            // FirstNode is the node byte of the first packet whose CRC checked out, so this shows
            // the link used the node given to the constructor.
            Assert.Equal(3, drive.FirstNode);
        }

        [Fact]
        public void Parameter_count_info_and_options_are_read_by_table_position()
        {
            using var drive = new FakeDrive();
            drive.Replies[CommandManual.id_readParaCnt] = d => Bytes((ushort)2);
            // Only parameter index 1 is answered; for any other index the function returns null
            // and the drive leaves that item out of the reply.
            drive.Replies[CommandManual.id_readParaInfo] = d => BitConverter.ToUInt16(d, 0) != 1 ? null
                : Bytes((ushort)0x9001, (ushort)7, 30000, -30000, 1500, (byte)1, (byte)0, (byte)0, (byte)1, (byte)1, "rpm Speed");
            // Comment reply: one leading byte followed by the text padded with zeros to 17 bytes.
            drive.Replies[CommandManual.id_readParaComment] = d => Bytes((byte)1, "2:Velocity".PadRight(17, '\0'));
            using var link = new Link(drive);
            var cmd = link.Pm.cmdData;
            var fb = link.Pm.feedbackData;

            Assert.True(link.Send(cmd.cmdReadParaCnt, CommandManual.id_readParaCnt));
            cmd.cmdReadParaInfo.ParaInd = 1;
            Assert.True(link.Send(cmd.cmdReadParaInfo, CommandManual.id_readParaInfo));
            cmd.cmdReadParaComment.ParaInd = 1;
            cmd.cmdReadParaComment.CommentMotorBrandInd = 0;
            Assert.True(link.Send(cmd.cmdReadParaComment, CommandManual.id_readParaComment));

            Assert.Equal(2, fb.fb_ReadParaCnt.ParaCn);
            Assert.Equal(0x9001, fb.fb_ReadParaInfo.HmiInd.paraInd);
            Assert.Equal(3000.0, fb.fb_ReadParaInfo.MaxValue);
            Assert.Equal(("rpm", "Speed"), (fb.fb_ReadParaInfo.Unit, fb.fb_ReadParaInfo.Comment));
            // Got holds the request data, here the parameter index and brand index written as two
            // ushorts.
            Assert.Equal(Bytes((ushort)1, (ushort)0), drive.Got[CommandManual.id_readParaComment]);
            Assert.Equal("2:Velocity", fb.fb_ReadParaComment.commentList[2]);
        }

        [Fact]
        public void Write_one_and_many_then_read_one_and_many_back()
        {
            using var drive = new FakeDrive();
            var store = new Dictionary<ushort, int> { [0x1001] = 0, [0x1002] = 0 };
            // The write request carries the parameter index as a ushort at offset 0 and the value
            // as an int at offset 2; the drive stores it and acknowledges with 0xFF.
            drive.Replies[CommandManual.id_writeSinglePara] = d => { store[BitConverter.ToUInt16(d, 0)] = BitConverter.ToInt32(d, 2); return new byte[] { 0xFF }; };
            drive.Replies[CommandManual.id_writeMultPara] = d =>
            {
                // Multi-write layout: a count byte, then 6 bytes per entry (ushort index, int
                // value), so entry i starts at 1 + 6i.
                for (int i = 0; i < d[0]; i++) store[BitConverter.ToUInt16(d, 1 + 6 * i)] = BitConverter.ToInt32(d, 3 + 6 * i);
                return new byte[] { 0xFF };
            };
            drive.Replies[CommandManual.id_readSinglePara] = d => Bytes(store[BitConverter.ToUInt16(d, 0)]);
            // Returns as many stored values as the ushort at the start of the request asks for,
            // each as 4 int bytes.
            drive.Replies[CommandManual.id_readMultPara] = d => store.Values.Take(BitConverter.ToUInt16(d, 0)).SelectMany(BitConverter.GetBytes).ToArray();
            using var link = new Link(drive);
            var cmd = link.Pm.cmdData;
            var fb = link.Pm.feedbackData;

            cmd.cmdWriteSinglePara.ParaInd = 0x1001;
            cmd.cmdWriteSinglePara.Para = -1234;
            Assert.True(link.Send(cmd.cmdWriteSinglePara, CommandManual.id_writeSinglePara));
            Assert.True(fb.fb_WriteSinglePara.IsSuccess);
            cmd.cmdReadSinglePara.ParaInd = 0x1001;
            Assert.True(link.Send(cmd.cmdReadSinglePara, CommandManual.id_readSinglePara));
            Assert.Equal(-1234, fb.fb_ReadSinglePara.ParaValue);

            cmd.cmdWriteMultPara.paraInd = new List<ushort> { 0x1001, 0x1002 };
            // 70000 is above the ushort range, so reading it back shows values travel as full
            // ints.
            cmd.cmdWriteMultPara.para = new List<int> { 5, 70000 };
            cmd.cmdWriteMultPara.ParaCnt = 2;
            Assert.True(link.Send(cmd.cmdWriteMultPara, CommandManual.id_writeMultPara));
            Assert.True(fb.fb_WriteMultPara.IsSuccess);
            cmd.cmdReadMultPara.ParaCnt(2, 2);
            Assert.True(link.Send(cmd.cmdReadMultPara, CommandManual.id_readMultPara));
            Assert.Equal(new[] { 5, 70000 }, fb.fb_ReadMultPara.ParaValue);
        }

        [Fact]
        public void Save_and_factory_reset_are_acknowledged()
        {
            using var drive = new FakeDrive();
            drive.Replies[CommandManual.id_savePara] = d => new byte[] { 0xFF };
            // Save is acknowledged with 0xFF and reset with 0x00; the asserts below expect the
            // first as success and the second as failure.
            drive.Replies[CommandManual.id_paraReset] = d => new byte[] { 0x00 };
            using var link = new Link(drive);
            var fb = link.Pm.feedbackData;
            Assert.True(link.Send(link.Pm.cmdData.cmdSavePara, CommandManual.id_savePara));
            Assert.True(link.Send(link.Pm.cmdData.cmdParaReset, CommandManual.id_paraReset));
            Assert.True(fb.fb_SavePara.IsSuccess);
            Assert.False(fb.fb_ResetPara.IsSuccess);
        }

        [Fact]
        public void Status_is_polled_in_normal_mode()
        {
            using var drive = new FakeDrive();
            // Same status layout as the default reply but with flag byte 0x14 instead of 0x04; the
            // set speed stays 1500 raw.
            drive.Replies[CommandManual.id_readStatus] = d => FakeDrive.Status(1500, 0x14);
            using var link = new Link(drive);
            var status = new StatusRead(link.Pm);
            Assert.True(link.WaitFor(CommandManual.id_readStatus));
            // The test expects the decoder to show raw set speed 1500 as 300 and to report both
            // flags from 0x14 as set.
            Assert.Equal(300f, status.ShowSetRPM);
            Assert.True(status.Enable);
            Assert.True(status.SelfLearning);
        }

        [Fact]
        public void Alarm_count_codes_texts_and_current_alarms()
        {
            using var drive = new FakeDrive();
            // Alarm count reply: a ushort count of 2 followed by the codes 7 and 9.
            drive.Replies[CommandManual.id_readErrorCnt] = d => Bytes((ushort)2, (byte)7, (byte)9);
            // Comment reply entries are an index byte followed by zero-terminated text, one after
            // the other.
            drive.Replies[CommandManual.id_readErrorComment] = d => Bytes("\u0001Over current\0\u0002Over voltage\0");
            drive.Replies[CommandManual.id_readErrorOccur] = d => new byte[] { 1, 7 };
            using var link = new Link(drive);
            var fb = link.Pm.feedbackData;
            Assert.True(link.Send(link.Pm.cmdData.cmdReadErrorCnt, CommandManual.id_readErrorCnt));
            Assert.True(link.Send(link.Pm.cmdData.cmdReadErrorComment, CommandManual.id_readErrorComment));
            Assert.Equal(new byte[] { 7, 9 }, fb.fb_ReadErrorCnt.ErrorCode);
            Assert.Equal(new[] { "Over current", "Over voltage" }, fb.fb_ReadErrorComment.errorInfoList.Select(e => e.Comment));
            Assert.Equal(2, fb.fb_ReadErrorComment.errorInfoList[1].Index);
            // No request for this id is queued by the test, so this value comes from a reply to
            // the regular alarm polling received during the sends above.
            Assert.Equal(new byte[] { 7 }, fb.fb_ReadError.ErrorList);
        }

        [Fact]
        public void Sampling_sends_the_channel_setup_and_decodes_the_rows()
        {
            using var drive = new FakeDrive();
            // Two channel records in the info reply, each a few bytes followed by 20 zero bytes;
            // the decoder reads widths and scaling for the sampled channels from these.
            drive.Replies[CommandManual.id_readSignalInfo] = d => Bytes((byte)5, (byte)0x12, (byte)1, new byte[20], (byte)9, (byte)0x04, (byte)0, new byte[20]);
            int replies = 0;
            // Only the first sampling request is answered; later ones return null, so dataFb holds
            // the rows of exactly one reply.
            drive.Replies[CommandManual.id_readSignal] = d => replies++ > 0 ? null : Bytes((byte)2, (byte)0, (ushort)25, 1000, (ushort)26, 2000);
            using var link = new Link(drive);
            var cmd = link.Pm.cmdData;
            var fb = link.Pm.feedbackData;
            Assert.True(link.Send(cmd.cmdReadSignalComment, CommandManual.id_readSignalInfo));

            cmd.cmdReadSignal.ClearChannel();
            cmd.cmdReadSignal.AddChannel(2, 9);
            cmd.cmdReadSignal.AddChannel(0, 5);
            cmd.cmdReadSignal.SampleInterval = 4;
            cmd.cmdReadSignal.SetChannelCount(2);
            // The sample decoder needs the channel records to know each channel's width and
            // scaling, so the info read above must finish first.
            fb.fb_ReadSignal.CurChnlList = fb.fb_ReadSignalInfo.ChInfoList.ToList();
            // Sampling requests go out only after the manager is switched to this sending mode.
            link.Pm.SetCommandSendingMode(CMDSendingMode.Ptclar_ISampling);
            Assert.True(link.WaitFor(CommandManual.id_readSignal));

            // The request is checked byte for byte: channel count 2, sample interval 4, then the
            // channel bytes 5 and 9.
            Assert.Equal(new byte[] { 2, 4, 5, 9 }, drive.Got[CommandManual.id_readSignal]);
            Assert.Equal(new[] { 5.0, 5.2 }, fb.fb_ReadSignal.dataFb[0]);
            Assert.Equal(new[] { 1000.0, 2000.0 }, fb.fb_ReadSignal.dataFb[1]);
        }

        [Fact]
        public void A_large_four_byte_sample_is_scaled_without_wrapping()
        {
            var fb = new FbkReadSignal();
            fb.CurChnlList = new List<ChannelInfo> { new ChannelInfo { byteWidth = 4, DotDive = 10, DotCnt = 1 } };
            // 300000000 times 10 is above Int32.MaxValue (2147483647), so an int product with the
            // channel's 10 would wrap; the expected value is the raw number unchanged.
            Assert.True(fb.Interpret(Bytes(CommandManual.id_readSignal, (ushort)6, (byte)1, (byte)0, 300000000)));
            Assert.Equal(new[] { 300000000.0 }, fb.dataFb[0]);
        }

        [Fact]
        public void A_write_too_long_for_the_packet_is_left_out_and_the_next_packet_starts_with_the_status_read()
        {
            var pm = new ProtocolManager();
            // No connection here: the packer is called directly with a 200-byte buffer, and the
            // first call just takes whatever it packs by default.
            var packet = new PackageDataEvent(new byte[200]);
            pm.PackDataHdl(null, packet);
            var write = pm.cmdData.cmdWriteMultPara;
            // With 32 entries the write data is 1 + 6 * 32 = 193 bytes, the item 196 with its
            // 3-byte header, and the packet 3 + 196 + 2 CRC = 201, one byte over the buffer.
            write.ParaCnt = 32;
            write.paraInd = Enumerable.Repeat((ushort)0x1001, 32).ToList();
            write.para = Enumerable.Repeat(1, 32).ToList();
            pm.cmdData.Add(write);
            pm.PackDataHdl(null, packet);
            // RealLen 5 is just the 3-byte head and 2-byte CRC: the oversized write was left out
            // and nothing else went in.
            Assert.Equal(5, packet.RealLen);
            pm.PackDataHdl(null, packet);
            // Byte 3 is the first item id after the packet head.
            Assert.Equal(CommandManual.id_readStatus, packet.Package[3]);
        }

        [Fact]
        public void Login_sends_the_password_and_takes_the_level()
        {
            using var drive = new FakeDrive();
            // The drive answers 0xEF only when the request data is the ASCII password 1234,
            // otherwise 0.
            drive.Replies[CommandManual.id_login] = d => new[] { Encoding.ASCII.GetString(d) == "1234" ? (byte)0xEF : (byte)0 };
            using var link = new Link(drive);
            link.Pm.LoginOption("1234");
            Assert.True(link.WaitFor(CommandManual.id_login));
            Assert.Equal(AuthorityLevel.AdministratorLevel, link.Pm.feedbackData.fb_Login.CurUserLevel);
        }

        [Fact]
        public void Self_learning_options_are_read_and_one_is_started()
        {
            using var drive = new FakeDrive();
            drive.Replies[CommandManual.id_readSelfLearnComment] = d => Bytes("\u0001Inertia\0\u0003Pole pairs\0");
            drive.Replies[CommandManual.id_writeSelfLearningCMD] = d => new byte[] { 0xFF };
            drive.Replies[CommandManual.id_writeControl] = d => new byte[] { 0xFF };
            using var link = new Link(drive);
            var learn = new SelfLearningComCtrl(link.Pm);
            Assert.True(learn.ReadSelfLearningConfig());
            // Entries keep the index byte from the reply, so the second entry has index 3, not 2.
            Assert.Equal(3, learn.slInfoList[1].Index);

            var send = new CommandSend(link.Pm);
            send.WriteSelflearningOption(learn.slInfoList[1].Index);
            send.WriteVelocity(25f);
            send.WriteCommand(ControlCommand.SERVO_ON, true);
            send.WriteCommand(ControlCommand.SELF_LEARNING, true);
            // Waiting for two further status replies gives the queued writes time to be sent and
            // answered before Got is checked.
            Assert.True(link.Next(CommandManual.id_readStatus));
            Assert.True(link.Next(CommandManual.id_readStatus));

            Assert.Equal(3, BitConverter.ToInt32(drive.Got[CommandManual.id_writeSelfLearningCMD], 0));
            byte[] ctrl = drive.Got[CommandManual.id_writeControl];
            // The control word must have only the Enable and SelfLearning bits set, with the
            // velocity as a float in bytes 4-7.
            Assert.Equal((1u << (int)ControlCommand.Enable) | (1u << (int)ControlCommand.SelfLearning), BitConverter.ToUInt32(ctrl, 0));
            Assert.Equal(25f, BitConverter.ToSingle(ctrl, 4));
            Assert.True(link.Pm.feedbackData.fb_WriteSelfLearnCMD.IsSuccess);
        }

        [Fact]
        public void A_reply_with_a_bad_crc_is_not_taken_and_the_packet_is_sent_again()
        {
            using var drive = new FakeDrive();
            int reads = 0;
            // The first read is answered with 111 and any later one with 222.
            drive.Replies[CommandManual.id_readSinglePara] = d => Bytes(++reads == 1 ? 111 : 222);
            // The CRC is broken only on the reply carrying the first answer, since reads is
            // incremented by the reply function before BreakCrc runs.
            drive.BreakCrc = p => p[3] == CommandManual.id_readSinglePara && reads == 1;
            using var link = new Link(drive);
            Assert.True(link.WaitFor(CommandManual.id_readStatus));
            link.Pm.cmdData.cmdReadSinglePara.ParaInd = 0x1001;
            Assert.True(link.Send(link.Pm.cmdData.cmdReadSinglePara, CommandManual.id_readSinglePara));
            Assert.Equal(222, link.Pm.feedbackData.fb_ReadSinglePara.ParaValue);
            // Two requests show the packet with the bad-CRC reply was sent again, and the value
            // taken is the second answer.
            Assert.Equal(2, drive.Count[CommandManual.id_readSinglePara]);
        }

        [Fact]
        public void An_error_item_closes_the_link_with_its_own_code()
        {
            using var drive = new FakeDrive();
            using var link = new Link(drive);
            Assert.True(link.WaitFor(CommandManual.id_readErrorOccur));
            // From now on the alarm item is answered with its id with the top bit set and an error
            // code, instead of normal data.
            drive.RawItem[CommandManual.id_readErrorOccur] = new byte[] { CommandManual.id_readErrorOccur | 0x80, (byte)ErrorComm.ERR_INS };
            // ComCloseEventHdl sets Closed; the wait is bounded to 3000 ms so a link that never
            // closes fails the test rather than hanging it.
            Assert.True(link.Closed.Wait(3000));
            Assert.Equal(CommStat.NotConnect, link.Comm.CommStatus);
            Assert.Equal(ErrorComm.ERR_INS, link.Comm.ErrorComm);
        }

        /// <summary>
        /// These libc calls exist only on Unix-like systems, so the serial test below needs one.
        /// </summary>
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        [Fact]
        public void A_serial_reply_longer_than_the_receive_buffer_is_read_whole()
        {
            // A pseudo-terminal stands in for the serial cable; its master end plays the drive.
            int master = posix_openpt(0x102);
            // The slave end of the pseudo-terminal can only be opened after grantpt and unlockpt
            // both succeed.
            Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0);
            // ptsname gives the slave device path, which the serial handler opens as its port
            // name.
            var port = new COMCommHandler(new COMConnData(Marshal.PtrToStringAnsi(ptsname(master)), 115200, 1));
            int realLen = 0;
            port.UnpackData += (s, e) => realLen = ((PackageDataEvent)e).RealLen;
            try
            {
                Assert.True(port.OpenCommPort());
                byte[] reply = new byte[4000];
                // Writes the length 4000 as a ushort at bytes 1-2, matching the packet head
                // [node][len]; the rest stays zero.
                BitConverter.GetBytes((ushort)reply.Length).CopyTo(reply, 1);
                Assert.Equal(reply.Length, (int)write(master, reply, (IntPtr)reply.Length));
                Assert.True(port.ReceiveMessage());
                // The handler reports the full 4000 bytes in one unpack event rather than a first
                // buffer-sized part.
                Assert.Equal(4000, realLen);
            }
            finally
            {
                // Both ends are closed even when an assert fails, so the pseudo-terminal is not
                // left open.
                port.CloseCommPort();
                close(master);
            }
        }
    }
}
