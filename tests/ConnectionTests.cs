/*
 * Provides the shared fixture and the connection cases. Every test class derives from
 * ControllerTest: its constructor resets the server's data and opens a connection to localhost,
 * and its Dispose closes that connection. Server state is reached through static members such as
 * Server.Reset and Server.SoftwareVersion. The assembly therefore turns off parallel test runs, so
 * that one case cannot change another's data mid-run.
 */
using MediaServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaServerChannelController.Tests
{
    /// <summary>Each case starts from the stand-in's data and a controller connected to this machine.</summary>
    public abstract class ControllerTest : System.IDisposable
    {
        protected readonly NetK2ChannelController controller = new NetK2ChannelController("app", "suite");

        /// <summary>
        /// Reset runs before the connection opens, so the controller sees the starting data and not
        /// whatever an earlier case left behind.
        /// </summary>
        protected ControllerTest()
        {
            Server.Reset();
            Assert.True(controller.OpenConnection("localhost"));
        }

        public virtual void Dispose()
        {
            controller.CloseConnection();
        }
    }

    public class ConnectionTests : ControllerTest
    {
        [Fact]
        public void OpensChecksAndClosesTheConnection()
        {
            Assert.Equal("localhost", controller.GetServerName());
            Assert.True(controller.IsConnected());
            Assert.False(controller.EncounterChannelessConnectionError());
            Assert.False(controller.IsAppServerSuspended());
            Assert.False(controller.IsMediaMgrSuspended());
            Assert.True(controller.CloseConnection());
            Assert.False(controller.IsConnected());
            // Closing a connection that is already closed reports false rather than throwing.
            Assert.False(controller.CloseConnection());
        }

        [Fact]
        public void RefusesAnEmptyHostAndAnotherMachine()
        {
            Assert.False(controller.OpenConnection(""));
            // Only the local machine is accepted. The empty host and any other name both fail and
            // leave the controller disconnected.
            Assert.False(controller.OpenConnection("media-server.invalid"));
            Assert.False(controller.IsConnected());
        }

        [Fact]
        public void ReadsSystemInformationAndRestarts()
        {
            Assert.Equal("9.5.0.1200", controller.GetSoftwareVersion());
            Assert.Equal(26, controller.GetClipStoreBoardId());
            Assert.True(controller.IsVersionEight);
            Assert.True(controller.IsDisposable);
            // Changing the version after connecting flips both properties. They therefore follow
            // the server's current version rather than a value taken at connect time.
            Server.SoftwareVersion = "7.0.0.1";
            Assert.False(controller.IsDisposable);
            Assert.False(controller.IsVersionEight);
            // After a restart the connection is dropped and clip lookups fail. The media manager
            // reports suspended until OpenConnection is called again.
            Assert.True(controller.SystemRestart());
            Assert.False(controller.IsConnected());
            Assert.False(controller.IsClipExist("Opener"));
            Assert.True(controller.IsMediaMgrSuspended());
            Assert.True(controller.OpenConnection("localhost"));
            Assert.True(controller.IsConnected());
            Assert.False(controller.IsMediaMgrSuspended());
            Assert.True(controller.IsClipExist("Opener"));
        }
    }
}
