/*
 * Runs clip imports and exports through the transfer queue and follows each one by its token. Each
 * test instance gets its own temporary folder for source and exported files. The constructor
 * creates that folder, and Dispose removes it after the base class closes the connection. A
 * transfer is started with ImportClip or ExportClip, polled with CheckTransferStatus, then aborted
 * or removed. Its state and errors come from the status call rather than from the start call.
 */
using System;
using System.IO;
using GrassValley.Mseries.TransferQueue;
using Xunit;

namespace MediaServerChannelController.Tests
{
    public class TransferTests : ControllerTest
    {
        /// <summary>
        /// A fresh GUID name keeps the folders of separate test instances apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public TransferTests()
        {
            Directory.CreateDirectory(folder);
        }

        public override void Dispose()
        {
            // The connection is closed first, and then the folder and its files are deleted
            // recursively.
            base.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ImportsAndExportsClips()
        {
            string file = Path.Combine(folder, "promo.mxf");
            // The imported clip takes the file's size, so 4096 zero bytes become a 4096-byte clip.
            File.WriteAllBytes(file, new byte[4096]);
            int token;
            float percentage;
            XfrOpState state;
            int errorCode;
            Assert.True(controller.ImportClip("localhost", "V:/promos/Promo", file, out token));
            // This transfer has already completed by the first status call, which reports 100
            // percent. GetTranferPercentage gives the same figure as text.
            Assert.True(controller.CheckTransferStatus(token, out percentage, out state, out errorCode));
            Assert.Equal(XfrOpState.XFER_COMPLETED, state);
            Assert.Equal(100, percentage);
            Assert.Equal("100", controller.GetTranferPercentage(token));
            Assert.True(controller.IsClipExist("V:/promos/Promo"));
            Assert.Equal(4096, controller.GetClipSize("V:/promos/Promo"));

            string exported = Path.Combine(folder, "opener.gxf");
            Assert.True(controller.ExportClip("localhost", "V:/default/Opener", exported, out token));
            Assert.True(controller.CheckTransferStatus(token, out percentage, out state, out errorCode));
            // The exported file is text that lists Opener's tracks, including its second audio
            // track, A2.
            Assert.Contains("TrackId=\"A2\"", File.ReadAllText(exported));
            // A completed transfer cannot be aborted but can be removed from the queue. After
            // removal, both the status call and a second removal throw for that token.
            Assert.Throws<InvalidOperationException>(() => controller.AbortClipTransfer(token));
            Assert.True(controller.RemoveQueuedClipTransfer(token));
            Assert.ThrowsAny<Exception>(() => controller.CheckTransferStatus(token, out percentage, out state, out errorCode));
            Assert.ThrowsAny<Exception>(() => controller.RemoveQueuedClipTransfer(token));
        }

        [Fact]
        public void AbortsAQueuedImport()
        {
            string file = Path.Combine(folder, "in.mxf");
            File.WriteAllBytes(file, new byte[16]);
            int token;
            float percentage;
            XfrOpState state;
            int errorCode;
            Assert.True(controller.ImportClip("localhost", "V:/promos/Incoming", file, out token));
            // Aborting a queued import leaves it in the cancel-pending state, and the clip is
            // never created.
            Assert.True(controller.AbortClipTransfer(token));
            controller.CheckTransferStatus(token, out percentage, out state, out errorCode);
            Assert.Equal(XfrOpState.XFER_CANCEL_PENDING, state);
            Assert.False(controller.IsClipExist("V:/promos/Incoming"));
        }

        [Fact]
        public void FailsTheImportOfAMissingFile()
        {
            int token;
            float percentage;
            XfrOpState state;
            int errorCode;
            // The start call accepts a missing source file. The failure appears only when the
            // status is polled: it returns false, with the error state and a nonzero error code.
            Assert.True(controller.ImportClip("localhost", "V:/promos/Promo", Path.Combine(folder, "missing.mxf"), out token));
            Assert.False(controller.CheckTransferStatus(token, out percentage, out state, out errorCode));
            Assert.Equal(XfrOpState.XFER_ERROR, state);
            Assert.NotEqual(0, errorCode);
            Assert.False(controller.IsClipExist("V:/promos/Promo"));
        }
    }
}
