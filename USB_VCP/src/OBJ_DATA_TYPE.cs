/*
 * Data types an object value can have, numbered 0 to 13 with UNKNOWN last; explicit values keep
 * each number fixed if members are reordered.
 */
namespace USB_VCP
{
    /// <summary>
    /// Object Data Types
    /// </summary>
    public enum OBJ_DATA_TYPE
    {
        BOOL = 0,
        INT = 1,
        UINT = 2,
        HEX = 3,
        STRING = 4,
        INT8 = 5,
        INT16 = 6,
        UINT8 = 7,
        UINT16 = 8,
        UINT64 = 9,
        HEX8 = 10,
        HEX16 = 11,
        FLOAT10 = 12,
        UNKNOWN = 13,
    }
}
