/*
 * Collects up to fifteen ObjectInfo entries in the order they are added, packing each into four
 * bytes of BufferID. It later writes returned values back into those objects by position. Clear
 * resets both the list and the buffer so a new set can be built.
 */
namespace USB_VCP
{
    public class WatchObjectPack
    {
        public const byte MAX_WATCH_COUNT = 15;
        /// <summary>
        /// 60 bytes is 15 entries of 4 bytes each: objPack low, objPack high, Index low, Index
        /// high.
        /// </summary>
        public byte[] BufferID { get; private set; } = new byte[60];

        private readonly ObjectInfo[] objList;
        private int objcount;

        public WatchObjectPack()
        {
            this.objList = new ObjectInfo[MAX_WATCH_COUNT];
            for (int i = 0; i < this.objList.Length; i++)
                this.objList[i] = null;
        }

        public void Clear()
        {
            for (int i = 0; i < this.objList.Length; i++)
                this.objList[i] = null;

            this.objcount = 0;
            System.Array.Clear(this.BufferID, 0, this.BufferID.Length);
        }

        public void SetID(ObjectInfo obj)
        {
            // Calls after the fifteenth entry, or with null, are ignored and leave the count
            // unchanged.
            if (this.objcount < this.objList.Length && obj != null)
            {
                this.objList[this.objcount] = obj;
                // For example, objPack 1 with Index 0x0123 in slot 0 writes 01 00 23 01.
                this.BufferID[(this.objcount * 4) + 0] = (byte)(obj.objPack & 0xFF);
                this.BufferID[(this.objcount * 4) + 1] = (byte)((obj.objPack >> 8) & 0xFF);
                this.BufferID[(this.objcount * 4) + 2] = (byte)((obj.Index & 0xFF));
                this.BufferID[(this.objcount * 4) + 3] = (byte)((obj.Index >> 8) & 0xFF);
                this.objcount++;
            }
        }

        /// <summary>
        /// values[i] goes to the i-th object added. Empty slots are skipped, and values beyond the
        /// shorter of the two lengths are ignored.
        /// </summary>
        public void UpdateBufferValue(int[] values)
        {
            ObjectInfo obj;
            for (int i = 0; i < this.objList.Length && i < values.Length; i++)
            {
                obj = this.objList[i];
                if (obj != null)
                    obj.value = values[i];
            }
        }
    }
}
