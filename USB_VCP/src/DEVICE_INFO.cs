using System;
using NLog;

namespace USB_VCP
{
    public struct AxisStatus
    {
        /// <summary>
        /// 축 번호
        /// </summary>
        public int No;

        /// <summary>
        /// 축 이름
        /// </summary>
        public String Name;

        /// <summary>
        /// 화면에 표시
        /// </summary>
        public bool Visible;
    }

    public struct HomingMethod
    {
        public int No;

        public String Name;
    }

    /// <summary>
    /// Members carry explicit values 0-4. Casting any other number still succeeds and gives an
    /// unnamed value.
    /// </summary>
    public enum DEVICE_TYPE
    {
        /// <summary>
        /// AlleRia-SERVO-II
        /// </summary>
        Alleria_SERVO2 = 0,

        /// <summary>
        /// AlleRia-SERVO-II-ABS
        /// </summary>
        Alleria_SERVO2_ABS = 1,

        /// <summary>
        /// AlleRia-STEP-II
        /// </summary>
        Alleria_STEP2 = 2,

        /// <summary>
        /// LiTTo-II MotionLink
        /// </summary>
        Alleria_MOTIONLINK = 3,

        /// <summary>
        /// ALLERIA-STEP-POS
        /// </summary>
        Alleria_POS = 4,
        DEVICE_POS = Alleria_POS,
    }
}
