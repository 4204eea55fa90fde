/*
 * Writes raw bytes into end a of a socat pty pair while VCPComm_V2 reads end b. The tests check
 * RecvAPacket's header hunt and its error codes. They check that a reply wait keeps its timeout
 * under a stream of garbage, and that SendAndWaitPacket passes over other-version frames while
 * joining split log frames into one queued message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using USB_VCP;
using Xunit;

namespace Tests.USBVCP
{
    /// <summary>
    /// VCPComm's receive rules against raw bytes written to the far end of a pseudo-terminal pair
    /// (socat), in place of a drive.
    /// </summary>
    public class PacketReceiveTests : IDisposable
    {
        readonly Process m_socat;
        /// <summary>
        /// A random suffix keeps parallel runs from sharing link paths; socat adds a and b to it.
        /// </summary>
        readonly string m_far = "/tmp/vcptest-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly VCPComm_V2 m_comm = new VCPComm_V2();

        public PacketReceiveTests()
        {
            m_socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={m_far}a pty,raw,echo=0,link={m_far}b") { UseShellExecute = false });
            // Polls up to 50 times at 50 ms, so 2.5 s in all, for both links before connecting.
            for (int i = 0; i < 50 && !(File.Exists(m_far + "a") && File.Exists(m_far + "b")); i++)
                Thread.Sleep(50);
            Assert.True(m_comm.Connect(m_far + "b"));
        }

        public void Dispose()
        {
            m_comm.Close();
            m_socat.Kill();
            m_socat.WaitForExit();
            File.Delete(m_far + "a");
            File.Delete(m_far + "b");
        }

        static byte[] Frame(byte version, byte command, params byte[] payload)
        {
            var frame = new byte[64];
            // Length 62 plus the header and length bytes makes the 64 bytes that a good receive
            // returns.
            frame[0] = 0xAA; frame[1] = 62; frame[2] = version; frame[3] = command;
            payload.CopyTo(frame, 4);
            return frame;
        }

        static byte[] LogFrame(byte info, string text)
        {
            // Six zero bytes, the first replaced by the info byte, come before the UTF-8 text,
            // sent as version 2, command 0x10.
            var payload = new byte[6].Concat(System.Text.Encoding.UTF8.GetBytes(text)).ToArray();
            payload[0] = info;
            return Frame(2, 0x10, payload);
        }

        void Feed(params byte[][] chunks)
        {
            using (var far = new FileStream(m_far + "a", FileMode.Open, FileAccess.Write))
            {
                foreach (var chunk in chunks)
                    far.Write(chunk, 0, chunk.Length);
            }
            // The pause lets the bytes cross the pty before the receive starts.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Five 0x55 bytes before the header are skipped and the frame is copied out. A hundred
        /// give VCPRECV_GARBAGE, and length 63 gives VCPRECV_LENGTH_ERR.
        /// </summary>
        [Theory]
        [InlineData(5, 62, 64)]
        [InlineData(100, 62, VCPComm.VCPRECV_GARBAGE)]
        [InlineData(0, 63, VCPComm.VCPRECV_LENGTH_ERR)]
        public void RecvAPacketHuntsHeaderAndChecksLength(int garbage, byte length, int expected)
        {
            var frame = Frame(2, 0x00, 1, 2, 3, 4);
            frame[1] = length;
            Feed(Enumerable.Repeat((byte)0x55, garbage).ToArray(), frame);

            var buffer = new byte[64];
            Assert.Equal(expected, m_comm.RecvAPacket(buffer, 200));
            if (expected > 0)
                Assert.Equal(frame, buffer);
        }

        [Fact]
        public void RecvAPacketTimesOutWithoutLength()
        {
            // A header with no length byte after it times out as VCPRECV_TO_LENGTH.
            Feed(new byte[] { 0xAA });
            Assert.Equal(VCPComm.VCPRECV_TO_LENGTH, m_comm.RecvAPacket(new byte[64], 200));
        }

        [Fact]
        public void ReplyWaitEndsWhileGarbageKeepsComing()
        {
            // The writer sends 100 garbage bytes every 2 ms or so for 3 s. The 100 ms reply wait
            // must still give null within 1 s.
            var clock = Stopwatch.StartNew();
            // Once nothing reads the port, the writes block until Dispose ends socat.
            new Thread(() =>
            {
                try
                {
                    using (var far = new FileStream(m_far + "a", FileMode.Open, FileAccess.Write))
                        while (clock.ElapsedMilliseconds < 3000)
                        {
                            far.Write(Enumerable.Repeat((byte)0x55, 100).ToArray(), 0, 100);
                            far.Flush();
                            Thread.Sleep(2);
                        }
                }
                catch (IOException) { }
            }) { IsBackground = true }.Start();
            Assert.Null(m_comm.SendAndWaitPacket(new PACKET_V2_COMM { Command = 0x00 }, 100));
            Assert.True(clock.ElapsedMilliseconds < 1000);
        }

        [Fact]
        public void ReplyWaitSkipsOtherVersionAndJoinsLogParts()
        {
            // The stream is a version 1 frame, two log parts with the first also carrying bit
            // 0x40, then the version 2 reply.
            Feed(Frame(1, 0x00, 0x11),
                LogFrame(0x80 | 0x40 | 3, "Hel"),
                LogFrame(0x80 | 3, "lo"),
                Frame(2, 0x00, 0x22));

            var reply = m_comm.SendAndWaitPacket(new PACKET_V2_COMM { Command = 0x00 });

            // The version 1 frame's 0x11 is passed over. One pop yields both log parts joined and
            // empties the queue.
            Assert.Equal(0x22u, new PACKET_V2_COMM(reply).Data);
            Assert.Equal("Hello", m_comm.PopRawLogPacketQueue().Message);
            Assert.False(m_comm.LogPacketsAvailable);
        }
    }
}
