/*
 * Runs a whole autotuning session against the simulated drive by calling FormAutotuning's private
 * view-model handlers through reflection, in the order the screen raises them. Each request object
 * goes in as the event arguments and comes back filled in by the handler. The session reads the
 * drive's resolution and top speed, enables the servo and autotuning, writes and starts a tuning
 * motion, and drains the sample buffer. It then rolls back, saves and disables the servo. The
 * manager is closed in finally, so each test leaves the drive disconnected.
 */
using System;
using System.Reflection;
using AutotuningModule;
using AutotuningModule.AtCommand;
using NetworkModule;
using ServoDrive;
using Tests.App;
using Tests.Drive;
using Tests.EtherCAT;
using Xunit;

namespace Tests.Autotuning
{
    /// <summary>
    /// The autotuning host's answers to the view model's requests (which WPF raises on Windows;
    /// here the handlers are called as the view model would) against the simulated drive.
    /// </summary>
    [Collection(DriveCollection.Name)]
    public class AutotuningHostTests
    {
        static ManagerDevices Manager => ManagerDevices.Instance;

        static T Raise<T>(FormAutotuning form, string handler, T e) where T : EventArgs
        {
            // The handler is found by name among the non-public instance methods, with form passed
            // as the sender. Returning e lets callers read the reply the handler wrote into it.
            typeof(FormAutotuning).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, e });
            return e;
        }

        /// <summary>Connects to port as the main window does (the device queues its object list itself).</summary>
        static DevicePOS Connect(string port) => Ui.Connect(port, device => { }, device => device.Objects.Loaded);

        [Fact]
        public void TuningRunGoesThroughTheHostToTheDrive()
        {
            try
            {
                using (var form = new FormAutotuning(Connect(DriveFixture.PortV2)))
                {
                    // Initialize: the drive's resolution and top speed set the motions' units.
                    var ppr = Raise(form, "ViewModel_DriveParameterEvent", new DriveParameterEventArgs { ReturnCode = -1, ParamId = "PULSEPERREVOLUTION" });
                    var speedMax = Raise(form, "ViewModel_DriveParameterEvent", new DriveParameterEventArgs { ReturnCode = -1, ParamId = "DriveSpeedMax" });
                    Assert.False(ppr.IsError || speedMax.IsError);
                    var motion = new AtMotionData();
                    motion.SetPulsePerRevolution(ppr.ParamVal);
                    motion.SetDriveMaxSpeed(speedMax.ParamVal);
                    // The tuning motion covers half a turn, that is, half the pulses per
                    // revolution. Its speed is 1000 rpm converted to pulses per second at that
                    // resolution.
                    motion.PosMotionItem.UsrVal = ppr.ParamVal / 2;
                    motion.VelMotionItem.SpdUsrVal = (int)MyUtility.ConvertRpmToPps(ppr.ParamVal, 1000);
                    motion.VelMotionItem.AccUsrVal = 1000;

                    Assert.False(Raise(form, "ViewModel_ServoEnableEvent", new ServoEnableEventArgs { ReturnCode = -1, IsEnabled = true }).IsError);
                    // The drive's status is read before the status handler is asked. It must then
                    // report both the connection and the enabled servo.
                    Manager.Device.ReadStatus();
                    var status = Raise(form, "ViewModel_SlaveStatusEvent", new SlaveStatusEventArgs { ReturnCode = -1 });
                    Assert.True(status.IsConnected && status.IsServoEnabled);
                    var enable = Raise(form, "ViewModel_AtCommandEvent", new AtCommandControl { ReturnCode = -1, AE = true, MAE = true });
                    Assert.True(!enable.IsError && enable.AE && enable.MAE && enable.IsReady);

                    var write = Raise(form, "ViewModel_AtCommandEvent", new AtCommandMotion
                    {
                        IsWrite = true,
                        DataSamplingPeriod = (byte)DataSamplingPeriodTypes.Period2,
                        IncrementalPosition = (sbyte)motion.PosMotionItem.UsrCvt,
                        Speed = (ushort)motion.VelMotionItem.SpdUsrCvt,
                        AccDec = (ushort)motion.VelMotionItem.AccUsrCvt
                    });
                    // The values in the drive's reply are copied into the raw fields, after which
                    // IsChanged must be false.
                    motion.PosMotionItem.RawVal = write.IncrementalPosition;
                    motion.VelMotionItem.SpdRawVal = write.Speed;
                    motion.VelMotionItem.AccRawVal = write.AccDec;
                    Assert.False(motion.IsChanged);
                    // Captured before the run so that both the run's change and the rollback can
                    // be checked against it.
                    byte inertiaBefore = Raise(form, "ViewModel_AtCommandEvent", new AtCommandConfig()).InertiaRatio;

                    var start = Raise(form, "ViewModel_AtCommandEvent", new AtCommandControl { JS = true, AS = true, MJS = true, MAS = true, MTS = true });
                    // The reply must show JS and AS set and TS clear.
                    Assert.True(start.JS && start.AS && !start.TS);
                    int samples = 0, position = 0, peak = 0;
                    AtCommandBuffer buffer;
                    // Buffers are pulled until the drive is Idle and the buffer is empty, and
                    // empty replies during the run are not counted. Summing PositionReference
                    // gives the reference position, and peak tracks its farthest point.
                    do
                    {
                        buffer = Raise(form, "ViewModel_AtCommandEvent", new AtCommandBuffer());
                        Assert.False(buffer.IsError || buffer.Status == AtOperations.Error);
                        if (!buffer.IsEmpty)
                        {
                            samples++;
                            position += buffer.PositionReference;
                            peak = Math.Max(peak, position);
                        }
                    } while (buffer.Status != AtOperations.Idle || !buffer.IsEmpty);
                    // The tuning motion goes the half turn forth and back.
                    Assert.True(samples > 100);
                    // The peak must lie within 100 pulses of the half turn, and the sum must come
                    // back to 0.
                    Assert.InRange(peak, motion.PosMotionItem.UsrVal - 100, motion.PosMotionItem.UsrVal + 100);
                    Assert.Equal(0, position);

                    // Tuning changed the inertia ratio. Rollback must restore the value read
                    // before the run, and the settings are then saved.
                    Assert.NotEqual(inertiaBefore, Raise(form, "ViewModel_AtCommandEvent", new AtCommandConfig()).InertiaRatio);
                    var rollback = Raise(form, "ViewModel_AtCommandEvent", new AtCommandRollback { Option = AtCommandRollback.Options.Rollback });
                    Assert.Equal(AtCommandRollback.Options.Rollback, rollback.Option);
                    Assert.Equal(inertiaBefore, Raise(form, "ViewModel_AtCommandEvent", new AtCommandConfig()).InertiaRatio);
                    Assert.False(Raise(form, "ViewModel_AtCommandEvent", new AtCommandSave { ReturnCode = -1 }).IsError);

                    // As for enabling, disabling is confirmed by a fresh status read.
                    Assert.False(Raise(form, "ViewModel_ServoEnableEvent", new ServoEnableEventArgs { ReturnCode = -1, IsEnabled = false }).IsError);
                    Manager.Device.ReadStatus();
                    Assert.False(Raise(form, "ViewModel_SlaveStatusEvent", new SlaveStatusEventArgs()).IsServoEnabled);
                }
            }
            finally
            {
                // Closing in finally leaves the shared manager disconnected for the next test in
                // the collection, even after a failed assertion.
                Manager.Close();
            }
        }

        [Fact]
        public void CommandFailsOnADriveWithoutAutotuning()
        {
            try
            {
                // The drive behind PortV1 has no autotuning, so the first enable command must
                // already report an error.
                using (var form = new FormAutotuning(Connect(DriveFixture.PortV1)))
                    Assert.True(Raise(form, "ViewModel_AtCommandEvent", new AtCommandControl { AE = true, MAE = true }).IsError);
            }
            finally
            {
                Manager.Close();
            }
        }
    }
}
