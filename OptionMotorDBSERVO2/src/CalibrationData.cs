/*
 * Holds calibration settings and results in one shared, lazily created instance whose public
 * fields are read and written directly. FormSubWizParam keeps the drive's encoder-count flag here.
 */
namespace OptionMotorDBSERVO2
{
    public class CalibrationData
	{
		private static CalibrationData _instance = null;
		
		public uint MoveSpeed = 10000;
		public ushort AccTime = 100;

		public int StartPosition = 0;
		public int EndPosition = 0;

		public bool Result = false;
		public float FBStepSize_Result = 0;

		public int bUseEncCnt = 0x00;

		protected CalibrationData()
		{
		}

		public static CalibrationData Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new CalibrationData();
				}

				return _instance;
			}
		}
	}
}
