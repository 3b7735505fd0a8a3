/*
 * Covers browsing and changing storage through the controller: volumes, bins and subbins, clip
 * lists and properties, clip attributes with their single-value getters, timecode parsing, and
 * clip management with media consolidation. A clip is named either by a short name, which resolves
 * into the default bin of V:, or by a full path of volume, bin and name. Each case checks a call's
 * return value and then reads state back through another call. Renames, moves and deletes are
 * therefore proven by existence checks on both the old and the new names.
 */
using System;
using System.Collections.Generic;
using MediaServerChannelControllerGlobals;
using Xunit;

namespace MediaServerChannelController.Tests
{
    public class StorageAndBinTests : ControllerTest
    {
        /// <summary>
        /// Returns the full bin list, where nested bins appear as slash paths.
        /// </summary>
        private List<string> Bins()
        {
            List<string> bins;
            controller.GetAllBins(out bins);
            return bins;
        }

        [Fact]
        public void BrowsesVolumesAndBinsAtEveryLevel()
        {
            List<string> volumes, subBins;
            // GetVolumes returns the count and fills the list.
            Assert.Equal(1, controller.GetVolumes(out volumes));
            Assert.Equal("V:", volumes[0]);
            string volume, bin;
            Assert.True(controller.GetCurrentVolumeBin(out volume, out bin));
            Assert.Equal(new[] { "V:", "default" }, new[] { volume, bin });
            // The order is default, news, promos, then news/sport, so a subbin is listed after
            // every top-level bin rather than right after its parent.
            Assert.Equal(new[] { "default", "news", "promos", "news/sport" }, Bins());
            // Subbins come back as full paths from the volume root, not just as their last
            // segment.
            Assert.Equal(1, controller.GetAllSubBins("news", out subBins));
            Assert.Equal("news/sport", subBins[0]);
            Assert.True(controller.IsBinExist("news/sport"));
            Assert.False(controller.IsBinExist("archive"));
        }

        [Fact]
        public void CreatesRenamesAndDeletesBins()
        {
            object errors, errorUris;
            Exception exception;
            Assert.True(controller.CreateBin("archive"));
            Assert.Contains("archive", Bins());
            // Creating a bin that already exists fails.
            Assert.False(controller.CreateBin("archive"));
            Assert.True(controller.RenameBin("archive", "vault"));
            // InvokeRenameBin is the variant with error outputs, and here it succeeds just as
            // RenameBin does.
            Assert.True(controller.InvokeRenameBin("vault", "store", out errors, out errorUris));
            // Renaming a parent bin carries its subbins and their clips along: news/sport becomes
            // bulletins/sport, and Goal is found at the new path.
            Assert.True(controller.InvokeRenameBin("news", "bulletins", out errors, out errorUris, out exception));
            Assert.Contains("bulletins/sport", Bins());
            Assert.True(controller.IsClipExist("V:/bulletins/sport/Goal"));
            Assert.True(controller.DeleteBin("store"));
            Assert.Equal(new[] { "default", "bulletins", "promos", "bulletins/sport" }, Bins());
            Assert.False(controller.RenameBin("archive", "other"));
            // A rename onto an existing bin name fails, and so does any call on a bin that no
            // longer exists.
            Assert.False(controller.InvokeRenameBin("promos", "default", out errors, out errorUris));
            Assert.False(controller.DeleteBin("archive"));
        }
    }

    public class ClipListTests : ControllerTest
    {
        [Fact]
        public void ListsClipsOfAllBinsAndOfOneWithTheirProperties()
        {
            List<string> clips;
            // A null bin lists all six clips on the volume. A bin name lists only that bin's
            // clips, without its subbins, and an unknown bin returns -1 rather than 0.
            Assert.Equal(6, controller.GetAllClips(out clips, null));
            Assert.Contains("V:/news/sport/Goal", clips);
            Assert.Equal(2, controller.GetAllClips(out clips, "news"));
            Assert.Equal(new[] { "V:/news/Headlines", "V:/news/Live" }, clips);
            Assert.Equal(-1, controller.GetAllClips(out clips, "archive"));

            object properties;
            // Properties come back as an object array with one row per clip. The first five fields
            // of Opener's row are its name, a format string, its kind, a false flag and its
            // length, and field 7 holds thumbnail bytes.
            Assert.True(controller.GetClipsProperties("V:", "default", out properties));
            object[] row = (object[])((object[])properties)[0];
            Assert.Equal(new object[] { "Opener", "MpegStdDef", "Clip", false, "00:00:30:00" }, new ArraySegment<object>(row, 0, 5));
            Assert.IsType<byte[]>(row[7]);
            // The promos bin has no clips, yet the call still returns true and leaves properties
            // null, so callers must check before casting.
            Assert.True(controller.GetClipsProperties("V:", "promos", out properties));
            Assert.Null(properties);

            object thumbnail;
            // GetThumbnail takes a URI made of host, volume, bin and clip rather than a clip name.
            Assert.True(controller.GetThumbnail("edl/cmf//localhost/V:/default/Opener", out thumbnail));
            Assert.False(controller.GetThumbnail("edl/cmf//localhost/V:/default/Missing", out thumbnail));
            Assert.True(controller.IsClipExist("Weather", true));
            Assert.False(controller.IsClipExist("Missing"));
        }
    }
}

namespace MediaServerChannelController.Tests
{
    public class ClipAttributeTests : ControllerTest
    {
        [Fact]
        public void ReadsAClipsAttributesMappedAndDecoded()
        {
            SClipAttributes attributes;
            // Opener's path comes back as volume, bin and name. Its 750-frame duration with marks
            // 0 and 750 spans the whole clip.
            Assert.True(controller.GetClipAttributes("Opener", out attributes));
            Assert.Equal("V:/default/Opener", attributes.strClip);
            Assert.Equal(new[] { 78643200, 750, 0, 750 }, new[] { attributes.nMovieSize, attributes.nDuration, attributes.nMarkin, attributes.nMarkout });
            Assert.Equal("10:00:00:00", attributes.tcStart.ToString());
            Assert.Equal("10:00:30:00", attributes.tcEnd.ToString());
            Assert.Equal(new DateTime(2026, 3, 2, 9, 15, 0), attributes.dtCreated);
            Assert.Equal(new uint[] { 1, 2 }, new[] { attributes.uVideoTracks, attributes.uAudioTracks });
            Assert.Equal(EVideoCompression.VC_MPEG, attributes.eCompression);
            Assert.Equal(EVideoFormat.VF_PAL, attributes.eFormat);

            // Each clip maps to a different compression value, so together these lines cover the
            // mapping from stored format to EVideoCompression.
            Assert.True(controller.GetClipAttributes("Weather", out attributes));
            Assert.Equal(EVideoCompression.VC_DV25, attributes.eCompression);
            Assert.Equal(EVideoFormat.VF_NTSC, attributes.eFormat);
            Assert.True(controller.GetClipAttributes("V:/default/Logo", out attributes));
            Assert.Equal(EVideoCompression.VC_DV50, attributes.eCompression);
            Assert.True(controller.GetClipAttributes("V:/news/Headlines", out attributes));
            Assert.Equal(EVideoCompression.VC_MPEGHD, attributes.eCompression);
            Assert.True(controller.GetClipAttributes("V:/news/Live", out attributes));
            Assert.Equal(EVideoCompression.VC_JPEG, attributes.eCompression);
            // Live is flagged as under construction and reports 420 frames.
            Assert.True(attributes.bUnderConstruction);
            Assert.Equal(420, attributes.nDuration);

            // A failed lookup still assigns the out struct, leaving it at defaults: a null path
            // and the zero enum value.
            Assert.False(controller.GetClipAttributes("Missing", out attributes));
            Assert.Null(attributes.strClip);
            Assert.Equal(0, (int)attributes.eCompression);
        }

        [Fact]
        public void SinglePropertyGettersAgreeWithTheAttributes()
        {
            string text;
            int value;
            TC tc;
            bool dropFrame;
            // Weather is drop-frame NTSC, so its length reads 00:01:00:02: drop-frame labelling
            // skips two frame numbers at the first minute boundary.
            Assert.True(controller.GetStringClipLength("Weather", out text));
            Assert.Equal("00:01:00:02", text);
            Assert.True(controller.GetIntClipMarkIn("Weather", out value));
            Assert.Equal(60, value);
            Assert.True(controller.GetIntClipMarkOut("Weather", out value));
            Assert.Equal(1740, value);
            // The integer form packs the timecode so its hex digits read as hours, minutes,
            // seconds and frames. For example, 00:59:59:00 is 0x00595900, and Opener's end of
            // 10:00:30:00 is 0x10003000.
            Assert.True(controller.GetIntClipStartTime("Weather", out value));
            Assert.Equal(0x00595900, value);
            Assert.True(controller.GetIntClipEndTime("Opener", out value));
            Assert.Equal(0x10003000, value);
            Assert.True(controller.GetTCClipStartTime("Weather", out tc));
            Assert.Equal("00:59:59:00", tc.ToString());
            Assert.True(controller.GetTCClipEndTime("Weather", out tc));
            Assert.Equal("01:00:59:00", tc.ToString());
            // Marks are frame offsets from the clip start. 60 frames is 2 s past 00:59:59:00,
            // giving 01:00:01:00, and 1740 frames is 58 s, giving 01:00:57:00.
            Assert.True(controller.GetTCMarkInTime("Weather", out tc));
            Assert.Equal("01:00:01:00", tc.ToString());
            Assert.True(controller.GetTCMarkOutTime("Weather", out tc));
            Assert.Equal("01:00:57:00", tc.ToString());
            Assert.True(controller.GetThumbnailMark("Weather", out value));
            Assert.Equal(90, value);
            Assert.True(controller.GetVideoCompressionType("Weather", out text));
            Assert.Equal("DVCPRO25", text);
            Assert.True(controller.GetVideoFormat("Weather", out text));
            Assert.Equal("525i 29.97Hz", text);
            Assert.True(controller.GetNumOfVideoTracks("Weather", out value));
            Assert.Equal(1, value);
            // GetClipSize returns the size directly and, unlike the bool getters, throws
            // ArgumentException for a missing clip.
            Assert.Equal(94371840, controller.GetClipSize("Weather"));
            Assert.True(controller.GetDropFrameStatus("Weather", out dropFrame));
            Assert.True(dropFrame);

            // A failed TC getter still hands back a zero timecode rather than null.
            Assert.False(controller.GetTCMarkInTime("Missing", out tc));
            Assert.Equal("00:00:00:00", tc.ToString());
            Assert.False(controller.GetIntClipMarkIn("Missing", out value));
            Assert.Throws<ArgumentException>(() => controller.GetClipSize("Missing"));
        }

        [Fact]
        public void TimecodeParsesItsTextAndRefusesOtherText()
        {
            TC tc = new TC(0);
            // ToString returns the text that Assign parsed. Fewer than four fields, or a
            // three-digit frame field, throws FormatException.
            tc.Assign("23:59:58:29");
            Assert.Equal("23:59:58:29", tc.ToString());
            Assert.Throws<FormatException>(() => tc.Assign("10:00"));
            Assert.Throws<FormatException>(() => tc.Assign("10:00:00:100"));
        }
    }

    public class ClipManagementTests : ControllerTest
    {
        [Fact]
        public void DeletesRenamesMovesAndCopiesClips()
        {
            Exception exception;
            Assert.True(controller.RenameClip("Opener", "Intro"));
            Assert.True(controller.IsClipExist("Intro"));
            Assert.False(controller.IsClipExist("Opener"));
            Assert.True(controller.RenameClip("Intro", "Start", out exception));
            // Renaming onto an existing clip fails and reports the cause through the exception
            // output.
            Assert.False(controller.RenameClip("Start", "Weather", out exception));
            Assert.NotNull(exception);
            Assert.True(controller.MoveClip("Logo", "V:/promos/Logo"));
            Assert.True(controller.IsClipExist("V:/promos/Logo"));
            Assert.False(controller.IsClipExist("Logo"));
            // Copying onto an existing clip replaces it, so Weather's mark out becomes 750,
            // Start's length.
            Assert.True(controller.CopyClip("Start", "Weather"));
            int length;
            Assert.True(controller.GetIntClipMarkOut("Weather", out length));
            Assert.Equal(750, length);
            Assert.True(controller.IsClipExist("Start"));
            Assert.True(controller.DeleteClip("Start"));
            Assert.False(controller.IsClipExist("Start"));

            Assert.False(controller.DeleteClip("Missing"));
            Assert.False(controller.RenameClip("Missing", "Other"));
            Assert.False(controller.MoveClip("Missing", "V:/promos/Other"));
            Assert.False(controller.CopyClip("Missing", "Other"));
        }

        [Fact]
        public void ConsolidatesMediaAndDeletes()
        {
            // Consolidation runs under a cookie. While it is open the status reports 25 percent
            // and no errors. After CompleteMediaConsolidation the cookie is no longer known, so
            // the status call returns false.
            int cookie = controller.StartMediaConsolidation("Opener");
            int percentage, errors;
            Assert.True(controller.GetAsyncOperationStatus(cookie, out percentage, out errors));
            Assert.Equal(new[] { 25, 0 }, new[] { percentage, errors });
            controller.CompleteMediaConsolidation(cookie);
            Assert.False(controller.GetAsyncOperationStatus(cookie, out percentage, out errors));

            // A missing clip still gets a cookie, and the failure shows up as one error in the
            // status rather than at start.
            cookie = controller.StartMediaConsolidation("Missing");
            Assert.True(controller.GetAsyncOperationStatus(cookie, out percentage, out errors));
            Assert.Equal(1, errors);

            object errorList, errorUris;
            Exception exception;
            // Deleting with consolidation removes the clip, and a second call fails because the
            // clip is gone.
            Assert.True(controller.DeleteClipConsolidate("Opener", out errorList, out errorUris, out exception));
            Assert.False(controller.IsClipExist("Opener"));
            Assert.False(controller.DeleteClipConsolidate("Opener", out errorList, out errorUris, out exception));
        }
    }
}
