/*
 * Contract for an item a user can view and edit: its ID, names and OBJ_DATA_TYPE, value comments
 * of a given CommentType, a string-to-key lookup through GetKey, per-bit comments, and four state
 * flags.
 */
using System.Collections.Generic;

namespace USB_VCP 
{
    public interface IEditableItem
    {
        ushort ID { get; }
        string Name { get; }
        string DetailName { get; }
        OBJ_DATA_TYPE DataType { get; }
        string ToString();
        COMMENT_TYPE CommentType { get; }
        string GetValueComment();
        string GetValueComment( int value );
        List<int> GetKeyList();
        bool GetKey( string value, out int key );
        List<COMMENT_BIT> BitsComment { get; }
        bool IsExist { get; }
        bool IsEditable { get; }
        bool IsSaving { get; }
        bool IsFixed { get; }
    }
}
