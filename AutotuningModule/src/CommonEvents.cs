/*
 * Event argument types that share a request flag, a return code and a debug-log flag; each derived
 * type adds its own payload fields.
 */
using System;

namespace AutotuningModule
{
    public class AtEventArgs : EventArgs
    {
        public bool IsRequest { get; set; }

        public int ReturnCode { get; set; }

        /// <summary>
        /// Derived on every read from ReturnCode: any nonzero code, such as -1 or 5, counts as an
        /// error, and 0 does not.
        /// </summary>
        public bool IsError { get { return (ReturnCode != 0); } }

        public bool IsDebugLogEnabled { get; set; }

        /// <summary>
        /// Defaults mean a new instance is not a request, reports no error and has debug logging
        /// off.
        /// </summary>
        public AtEventArgs()
        {
            IsRequest = false;
            ReturnCode = 0;
            IsDebugLogEnabled = false;
        }
    }
    
    public class DriveAlarmEventArgs : AtEventArgs
    {
        public int Code { get; set; }
    }
    
    public class DriveParameterEventArgs : AtEventArgs
    {
        public String ParamId { get; set; }

        public int ParamVal { get; set; }
    }

    public class LogMessageEventArgs : AtEventArgs
    {
        public int Level { get; set; }

        public String Message { get; set; }
    }

    public class ServoEnableEventArgs : AtEventArgs
    {
        public bool IsEnabled { get; set; }
    }

    public class SizeEventArgs : AtEventArgs
    {
        public int Height { get; set; }
        
        public int Width { get; set; }
    }

    public class SlaveStatusEventArgs : AtEventArgs
    {
        public bool IsConnected { get; set; }

        public bool IsServoEnabled { get; set; }

        public int AlarmCode { get; set; }
    }
}
