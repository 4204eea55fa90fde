/*
 * Tests EEPROM content decoding and ECAT port status against hand-built buffers, and tests the
 * memory map read with no drive attached. Buffers are 8-byte slots of two BitConverter words,
 * erased to 0xFF. MemoryContentManager.Find decodes a buffer by layout number and returns null
 * when the page states or buffer size do not fit.
 */
using System;
using NetworkModule;
using Xunit;

namespace Tests.Network
{
    public class MemoryContentTests
    {
        static void Put(byte[] buf, int offset, uint a, uint b)
        {
            BitConverter.GetBytes(a).CopyTo(buf, offset);
            BitConverter.GetBytes(b).CopyTo(buf, offset + 4);
        }

        static byte[] Erased(int size)
        {
            byte[] buf = new byte[size];
            for (int i = 0; i < size; i++) buf[i] = 0xFF;
            return buf;
        }

        [Fact]
        public void TwoPageEepromKeepsTheLatestRecordOfTheValidPage()
        {
            byte[] buf = Erased(64);
            Put(buf, 0, 0xFFFFFFFF, 0);         // page 1 erased
            Put(buf, 32, 0x00000000, 3);        // page 2 valid, 3 transfers
            Put(buf, 40, 100, 5);               // value, id
            Put(buf, 48, 200, 5);
            Put(buf, 8, 999, 9);                // on the erased page, not read

            // Layout 1 has two 32-byte pages, and only page 2 has a valid header. So its records
            // at 40 and 48 are read, and the erased page's record at 8 is ignored.
            var memory = MemoryContentManager.Find(1, buf);
            var param = Assert.Single(memory.Parameters);
            Assert.Equal(5u, param.ID);
            Assert.Equal(200, param.Value);
            // The address is counted from the page start: offset 48 minus page start 32 gives 16.
            // The later record wins, and the earlier value 100 becomes its Previous.
            Assert.Equal(16u, param.Address);
            Assert.Equal(100, Assert.Single(param.Previous).Value);
            // The header plus two records fill 3 slots of page 2. The transfer count comes from
            // the header's second word.
            Assert.Equal(3, memory.UsedSpace);
            Assert.Equal("3", memory.Info["Page Transfer Count"]);

            Put(buf, 0, 0x00000000, 0);         // both pages valid
            // Two valid pages, an unknown layout number or a 14-byte buffer all give null.
            Assert.Null(MemoryContentManager.Find(1, buf));
            Assert.Null(MemoryContentManager.Find(7, buf));
            Assert.Null(MemoryContentManager.Find(1, new byte[14]));
        }

        [Fact]
        public void OnePageReverseEepromKeepsTheFirstRecord()
        {
            byte[] buf = Erased(40);
            Put(buf, 0, 0x00000000, 0);
            Put(buf, 8, 7, 11);                 // id, value
            Put(buf, 16, 2, 22);
            Put(buf, 24, 7, 33);

            // In layout 2 a record is id then value, and the first record for an id is kept. So id
            // 7 holds 11, and the later 33 is its Previous; the header plus three records use 4
            // slots.
            var memory = MemoryContentManager.Find(2, buf);
            Assert.Equal(new uint[] { 2, 7 }, memory.Parameters.ConvertAll(p => p.ID));
            Assert.Equal(11, memory.Parameters[1].Value);
            Assert.Equal(33, Assert.Single(memory.Parameters[1].Previous).Value);
            Assert.Equal(4, memory.UsedSpace);
            Assert.Equal("Page Valid", memory.Info["Page Status"]);
            Assert.Null(MemoryContentManager.Find(2, new byte[3]));
        }

        [Fact]
        public void MapListReadEndsWhenTheDriveDoesNotAnswer()
        {
            // No port is connected, so the read must fail. Wait caps it at 5 s, so a hang fails
            // the test instead of stalling it.
            var read = System.Threading.Tasks.Task.Run(() => new StorageMemoryMap(new USB_VCP.VCPComm_V2()).ReadMemoryMapInfo());
            Assert.True(read.Wait(5000));
            Assert.False(read.Result);
        }
    }

    public class PortStatusTests
    {
        [Fact]
        public void EachPortReadsItsOwnLoopAndCommBits()
        {
            byte[] rxerr = new byte[20];
            // Port 1 takes Invalid, RxError, Fowarded and LinkLost from indexes 2, 3, 9 and 0x11.
            rxerr[2] = 4; rxerr[3] = 5; rxerr[9] = 6; rxerr[0x11] = 7;
            var port0 = new ECATPortStatus();
            var port1 = new ECATPortStatus();
            // DL status 0x0111: port 0 loop/comm are bits 0/1, port 1 bits 2/3.
            port0.Update(0, 0x20, 0x04, rxerr);
            port1.Update(1, 0x20, 0x04, rxerr);

            Assert.False(port0.Link);
            Assert.False(port0.Loop);
            Assert.False(port0.Comm);
            Assert.True(port1.Link);
            Assert.True(port1.Loop);
            Assert.False(port1.Comm);
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, new[] { port1.Invalid, port1.RxError, port1.Fowarded, port1.LinkLost });
        }
    }
}
