/*
 * Holds a snapshot of drive registers plus a list of watched objects. It also keeps a flat byte
 * buffer of their IDs and subindexes, which AssignNewObjects rebuilds whenever the list is
 * replaced.
 */
namespace USB_VCP
{
    public class ECATMonitorPack
    {
        private byte[] buffObjID;

        public byte AlStatus { get; set; }
        public ushort ControlWord { get; set; }
        public ushort StatusWord { get; set; }
        public sbyte ModeofOp { get; set; }
        public sbyte ModeofDp { get; set; }
        public ushort ErrorCode { get; set; }
        public uint DigitalInput { get; set; }
        public uint DigitalOutput { get; set; }

        public ECATOBJECT_MONITOR[] Objects { get; private set; }

        public byte[] ObjectsIndex { get => this.buffObjID; }
        public const byte MAX_WATCH_OBJECTS_CNT = 10;

        public ECATMonitorPack()
        {
            this.AlStatus = 0;
            this.ControlWord = 0;
            this.StatusWord = 0;
            this.ModeofOp = 0;
            this.ModeofDp = 0;
            this.ErrorCode = 0;
            this.DigitalInput = 0;
            this.DigitalOutput = 0;

            this.Objects = new ECATOBJECT_MONITOR[0];
            // Each watched object takes three bytes: ID low byte, ID high byte, then subindex. Ten
            // slots give 30 bytes.
            this.buffObjID = new byte[MAX_WATCH_OBJECTS_CNT * (2 + 1)];
            for (int i = 0; i < this.buffObjID.Length; i++)
                this.buffObjID[i] = 0;
        }

        public void AssignNewObjects(ECATOBJECT_MONITOR[] newobjects)
        {
            // The buffer is zeroed first so that slots from a longer previous list do not linger.
            for (int i = 0; i < this.buffObjID.Length; i++)
                this.buffObjID[i] = 0;

            if (newobjects != null && newobjects.Length > 0)
            {
                // Objects keeps the whole array even if it has more than ten entries, but only the
                // first ten are written into the ID buffer.
                this.Objects = newobjects;

                for (int i = 0; i < newobjects.Length && i < MAX_WATCH_OBJECTS_CNT; i++)
                {
                    // For example, ID 0x6041 with subindex 0 in slot 1 fills bytes 3 to 5 with
                    // 0x41, 0x60 and 0x00.
                    this.buffObjID[(i * 3) + 0] = (byte)((newobjects[i].ID) & 0xFF);
                    this.buffObjID[(i * 3) + 1] = (byte)((newobjects[i].ID >> 8) & 0xFF);
                    this.buffObjID[(i * 3) + 2] = newobjects[i].Subindex;
                }
            }
            else
                this.Objects = new ECATOBJECT_MONITOR[0];
        }
    }
}
