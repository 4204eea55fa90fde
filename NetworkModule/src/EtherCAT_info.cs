namespace NetworkModule
{
	/// <summary>
	/// EtherCAT Object info
	/// </summary>
	public class EtherCATObjectInfo : EtherCATObjectBase
	{
		private ushort _ID;
		private byte _MaxSubindex;
		/// <summary>
		/// Starts empty and is never filled in this class, so callers add sub-objects themselves,
		/// independently of MaxSubIndex.
		/// </summary>
		private System.Collections.Generic.List<EtherCATSubObjectInfo> _SubObjects = new System.Collections.Generic.List<EtherCATSubObjectInfo>();
		/// <summary>
		/// Constructor only with object id, mostly used to search in libraries
		/// </summary>
		/// <param name="id">object id</param>
		/// <param name="maxsubindex">Max. subindex of object</param>
		public EtherCATObjectInfo(ushort id, byte maxsubindex = 0)
		{
			_ID = id;
			_MaxSubindex = maxsubindex;
		}

		/// <summary>
		/// Builds the info from a queried object description; name, type, length and access are
		/// handed to the base class through UpdateObjectInfo.
		/// </summary>
		public EtherCATObjectInfo(USB_VCP.ECATOBJ_INFO objinfo)
		{
			_ID = objinfo.Index;
			_MaxSubindex = objinfo.MaxSubindex;
			UpdateObjectInfo(objinfo.Name, objinfo.ObjType, objinfo.Length, objinfo.Access);
		}

		#region EtherCATObjectBase Members
		public override ushort ID { get { return _ID; } }
		/// <summary>
		/// The ID is padded to four uppercase hex digits, e.g. ID 0x1F gives "Object 0x001F - "
		/// followed by the name.
		/// </summary>
		public override string DetailName { get { return $"Object 0x{ID:X4} - {Name}"; } }
		#endregion

		/// <summary>
		/// Max. subindex of object
		/// </summary>
		public byte MaxSubIndex { get { return _MaxSubindex; } set { _MaxSubindex = value; } }
		/// <summary>
		/// Does object has subobjects (EnumDesc or similar specific objects)
		/// </summary>
		public bool HasSubObjects {  get { return (_MaxSubindex > 0); } }
		/// <summary>
		/// Subobjects in this object (if available)
		/// </summary>
		public System.Collections.Generic.List<EtherCATSubObjectInfo> SubObjects {  get { return _SubObjects; } }
	}
	/// <summary>
	/// EtherCAT Subobject info
	/// </summary>
	public class EtherCATSubObjectInfo : EtherCATObjectBase
	{
		private ushort _ID;
		private byte _subindex;

		/// <summary>
		/// Search-key constructor: UpdateObjectInfo is not called, so only ID and subindex are set.
		/// </summary>
		public EtherCATSubObjectInfo(ushort id, byte subindex)
		{
			_ID = id;
			_subindex = subindex;
		}

		public EtherCATSubObjectInfo(USB_VCP.ECATOBJ_DESC objdesc)
		{
			_ID = objdesc.Index;
			_subindex = objdesc.Subindex;
			UpdateObjectInfo(objdesc.Name, objdesc.ObjType, objdesc.Length, objdesc.Access);
		}

		#region EtherCATObjectBase Members
		public override ushort ID { get { return _ID; } }
		public override byte SubIndex { get { return _subindex; } }
		/// <summary>
		/// SubIndex prints in decimal, e.g. ID 0x1F with subindex 10 gives "Object 0x001F Subindex
		/// 10 - " followed by the name.
		/// </summary>
		public override string DetailName { get { return $"Object 0x{ID:X4} Subindex {SubIndex} - {Name}"; } }
		#endregion
	}
}
