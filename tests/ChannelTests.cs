using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.Control;
using MediaServerChannelControllerGlobals;
using Xunit;

namespace MediaServerChannelController.Tests
{
    public class PlayoutTests : ControllerTest
    {
        /// <summary>
        /// Drops GetStatus's bool result and keeps only the status text, so tests can assert on it
        /// inline.
        /// </summary>
        private string Status(int channel)
        {
            string status;
            controller.GetStatus(channel, out status);
            return status;
        }

        [Fact]
        public void LoadsAndEjectsAClip()
        {
            Assert.Equal("Eject", Status(1));
            // Load takes a bare clip name, but the loaded name comes back as a full uri carrying
            // host, volume and bin.
            Assert.True(controller.Load(1, "Opener"));
            Assert.Equal("Cued", Status(1));
            Assert.Equal("edl/cmf//localhost/V:/default/Opener", controller.GetCurrentLoadedClipName(1));
            Assert.True(controller.Eject(1));
            Assert.Equal("Eject", Status(1));
            // After Eject the loaded name is the empty string, not null.
            Assert.Equal("", controller.GetCurrentLoadedClipName(1));
            // A missing clip and an unknown channel both make Load return false.
            Assert.False(controller.Load(1, "Missing"));
            Assert.False(controller.Load(9, "Opener"));
            string unknown;
            Assert.False(controller.GetStatus(9, out unknown));
            // GetStatus still fills its out parameter on failure, with STATUS_UNKNOWN.
            Assert.Equal(MediaServerChannelController.STATUS_UNKNOWN, unknown);
        }

        [Fact]
        public void ReportsStorageAndSetsEEModeAndTimecodeSources()
        {
            string remaining;
            Assert.True(controller.GetStorage(1, out remaining));
            Assert.Equal("99:56:28", remaining);
            Assert.True(controller.SetEEMode(1, true));
            Assert.True(controller.SetEEMode(1, false));
            Assert.False(controller.SetEEMode(9, true));

            ETimerMode timer;
            ELTCTimerMode ltc;
            Assert.True(controller.GetTimecodeSource(1, out timer));
            // Only the number of the starting timer mode is asserted; the setter is then read back
            // to show it persists.
            Assert.Equal(1, (int)timer);
            Assert.True(controller.SetTimecodeSource(1, ETimerMode.INTERNAL_TIMER));
            Assert.True(controller.GetTimecodeSource(1, out timer));
            Assert.Equal(ETimerMode.INTERNAL_TIMER, timer);
            // Channel 2 already reads ANC_LTC, while channel 1 only reads it after being set, so
            // the LTC source is kept per channel.
            Assert.True(controller.GetLTCTimecodeSource(2, out ltc));
            Assert.Equal(ELTCTimerMode.ANC_LTC, ltc);
            Assert.True(controller.SetLTCTimecodeSource(1, ELTCTimerMode.ANC_LTC));
            Assert.True(controller.GetLTCTimecodeSource(1, out ltc));
            Assert.Equal(ELTCTimerMode.ANC_LTC, ltc);
            Assert.False(controller.GetTimecodeSource(9, out timer));
        }

        [Fact]
        public void SwitchesTheChannelModeEjectingFirst()
        {
            Assert.True(controller.Load(1, "Opener"));
            // Switching to player mode ejects a loaded clip first, which leaves the loaded name
            // empty; switching to default after a reload does the same.
            Assert.True(controller.SetChannelToPlayer(1));
            Assert.True(controller.IsChannelPlayer(1));
            Assert.Equal("", controller.GetCurrentLoadedClipName(1));
            Assert.True(controller.SetChannelToRecorder(1));
            Assert.True(controller.IsChannelRecorder(1));
            Assert.True(controller.Load(1, "Opener"));
            Assert.True(controller.SetChannelToDefault(1));
            Assert.True(controller.IsChannelDefault(1));
            Assert.Equal("", controller.GetCurrentLoadedClipName(1));
            Assert.False(controller.SetChannelToPlayer(9));
            // EjectBefChangeChannelMode, the step the mode switches rely on, also returns false
            // for an unknown channel.
            Assert.False(controller.EjectBefChangeChannelMode(9));
        }

        [Fact]
        public void ReadsTheChannelStatus()
        {
            bool status;
            TC timecode;
            int mask;
            Assert.True(controller.GetIntCurrentTimecode(1, out mask));
            // Before any clip is loaded, the call succeeds and gives 0.
            Assert.Equal(0, mask);
            Assert.True(controller.Load(1, "Weather"));
            Assert.True(controller.GetReferencePresentStatus(1, out status) && status);
            Assert.True(controller.GetReferenceLockedStatus(1, out status) && status);
            Assert.True(controller.GetANCVITCPresentStatus(1, out status) && status);
            Assert.True(controller.GetANCLTCPresentStatus(2, out status) && !status);
            Assert.True(controller.GetChannelOfflineStatus(1, out status) && !status);
            Assert.True(controller.GetTCCurrentTimecode(1, out timecode));
            Assert.Equal("01:00:01:00", timecode.ToString());
            Assert.True(controller.GetIntCurrentTimecode(1, out mask));
            // The integer packs the timecode one byte per field, hours highest: 01:00:01:00 gives
            // the bytes 01 00 01 00, which is 0x01000100.
            Assert.Equal(0x01000100, mask);
            Assert.False(controller.GetChannelOfflineStatus(9, out status));
        }
    }

    public class ControllerPoolTests : ControllerTest
    {
        [Fact]
        public void SharesOneControllerAndWinsAStolenChannelBack()
        {
            ISimplePlayerRecorder first = ControllerPool.Instance.GetController(1);
            // While the channel stays held, the pool returns the very same controller instance.
            Assert.Same(first, ControllerPool.Instance.GetController(1));
            Assert.Null(ControllerPool.Instance.GetController(9));

            // A second proxy that connects to the same host and takes channel 1 steals it. The
            // first controller then throws StolenChannelException, and the pool answers with a new
            // controller that reads as ejected.
            AppServerMgrProxy other = new AppServerMgrProxy();
            other.SetHost("localhost");
            Assert.True(other.Connect());
            Assert.NotNull(other.GetController(1));
            Assert.Throws<StolenChannelException>(() => first.State);
            ISimplePlayerRecorder second = ControllerPool.Instance.GetController(1);
            Assert.NotSame(first, second);
            Assert.Equal("Eject", second.State);
        }

        [Fact]
        public void CleansChannelsWithAndWithoutDisposing()
        {
            ISimplePlayerRecorder first = ControllerPool.Instance.GetController(1);
            // CleanChannel(false) leaves the old controller readable, yet the pool still hands out
            // a new one afterwards.
            ControllerPool.Instance.CleanChannel(false);
            Assert.Equal("Eject", first.State);
            ISimplePlayerRecorder second = ControllerPool.Instance.GetController(1);
            Assert.NotSame(first, second);
            Assert.Null(ControllerPool.Instance.GetController(9));
            // CleanChannel(true) makes the old controller throw StolenChannelException on its next
            // read.
            ControllerPool.Instance.CleanChannel(true);
            Assert.Throws<StolenChannelException>(() => second.State);
            Assert.NotSame(second, ControllerPool.Instance.GetController(1));
        }

        [Fact]
        public void ReconnectsADisconnectedServer()
        {
            // After SystemRestart the controller reports itself disconnected until the pool is
            // asked for a controller, which brings the connection back, as the last assertion
            // checks.
            Assert.True(controller.SystemRestart());
            Assert.False(controller.IsConnected());
            Assert.NotNull(ControllerPool.Instance.GetController(1));
            Assert.True(controller.IsConnected());
        }
    }
}
