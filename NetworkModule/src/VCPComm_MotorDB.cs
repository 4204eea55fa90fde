/*
 * Attaches motor database storage, chosen by device type, to a VCP connection; StorageReset clears
 * it and GetMotorName formats a motor number with its name from an INI file.
 */
using USB_VCP;

namespace NetworkModule
{
	public class VCPComm_MotorDB : IVCPComm_Base
	{
		public IVCPComm Comm { get; }
		public StorageMotorDB MotorDB { get; }

		/// <summary>
		/// Only Alleria_POS and Alleria_SERVO2_ABS get dedicated storage. Every other type uses
		/// StorageMotorDBAlleriaSERVO2.
		/// </summary>
		public VCPComm_MotorDB(IVCPComm comm  , DEVICE_TYPE basetype)
		{
			this.Comm = comm;

			if (basetype == DEVICE_TYPE.Alleria_POS)
				this.MotorDB = new StorageMotorDBAlleriaPOS(Comm);
			else if (basetype == DEVICE_TYPE.Alleria_SERVO2_ABS)
				this.MotorDB = new StorageMotorDBAlleriaSERVO2ABS(Comm);
			else
				this.MotorDB = new StorageMotorDBAlleriaSERVO2(Comm);
		}

		public void StorageReset()
		{
			MotorDB.Reset();
		}

		public static string GetMotorName(int motorno)
		{
			// An empty name from the MOTOR_NUMBER section is shown as "Unknown", so 12 gives
			// "Unknown (12)".
			IniFile iniFile = new IniFile("", "MotorDefines.ini");
			string name = iniFile.GetString("MOTOR_NUMBER", motorno.ToString());
			return string.Format("{0} ({1})", name.Length > 0 ? name : "Unknown", motorno);
		}
	}


}
