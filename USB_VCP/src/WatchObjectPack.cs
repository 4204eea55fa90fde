/*
 * Collects up to fifteen objects in call order and packs each one's pack number and index into
 * BufferID as four little-endian bytes. Values read back are later copied to the objects by slot
 * position.
 */
using System;

namespace USB_VCP
{
    public class WatchObjectPack
    {
        public const byte MAX_WATCH_COUNT = 15;
        /// <summary>
        /// Slot n occupies bytes 4n to 4n+3, and unused slots stay zero.
        /// </summary>
        public byte[] BufferID { get; private set; } = new byte[MAX_WATCH_COUNT * 4];
        private readonly ObjectInfo[] objList;
        private int objcount = 0;

        public WatchObjectPack()
        {
            objList = new ObjectInfo[MAX_WATCH_COUNT];
            for (int i = 0; i < objList.Length; i++) objList[i] = null;
        }

        public void Clear()
        {
            for (int i = 0; i < objList.Length; i++) objList[i] = null;
            objcount = 0;
            Array.Clear(BufferID, 0, BufferID.Length);
        }

        public void SetID(ObjectInfo obj)
        {
            // Once all fifteen slots are filled, further calls are ignored silently, as are null
            // objects.
            if (objcount < objList.Length && obj != null)
            {
                objList[objcount] = obj;
                // For example, objPack 0x0102 with Index 5 gives the bytes 02 01 05 00.
                BufferID[objcount * 4 + 0] = (byte)(obj.objPack & 0xff);
                BufferID[objcount * 4 + 1] = (byte)((obj.objPack >> 8) & 0xff);
                BufferID[objcount * 4 + 2] = (byte)((obj.Index) & 0xff);
                BufferID[objcount * 4 + 3] = (byte)((obj.Index >> 8) & 0xff);
                objcount++;
            }
        }

        public void UpdateBufferValue(int[] values)
        {
            int i = 0;
            // values[i] goes to slot i, and extra values or empty slots are skipped.
            for (; i < objList.Length && i < values.Length; i++)
            {
                ObjectInfo obj = objList[i];
                if (obj != null)
                    obj.value = values[i];
            }
        }
    }
}
