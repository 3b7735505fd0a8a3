/*
 * Drives the controller's clip and track editing calls and checks each result by reading back
 * marks, length, and start and end timecodes. Clip edits cover trimming, subclips, joins,
 * thumbnails and timecode striping, given by frame numbers and, where offered, by timecodes. Track
 * edits add and remove audio, key and video tracks and read track layouts under the current and
 * pre-version-eight server layouts. The worked numbers rely on Opener being a PAL clip of 750
 * frames, 30 s at 25 fps, starting at 10:00:00:00.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaServerChannelControllerGlobals;
using MediaServerStandIn;
using Xunit;

namespace MediaServerChannelController.Tests
{
    public class ClipEditTests : ControllerTest
    {
        /// <summary>
        /// Builds a TC from text. Assign throws FormatException on malformed text, so a bad literal
        /// fails the test at the call site.
        /// </summary>
        private static TC Timecode(string text)
        {
            TC tc = new TC(0);
            tc.Assign(text);
            return tc;
        }

        /// <summary>
        /// Collects the five values each edit is judged by into one space-separated line. The
        /// getters' return values are ignored, so a missing clip shows up as default values instead
        /// of failing here.
        /// </summary>
        private string Read(string clip)
        {
            int markIn, markOut;
            string length;
            TC start, end;
            controller.GetIntClipMarkIn(clip, out markIn);
            controller.GetIntClipMarkOut(clip, out markOut);
            controller.GetStringClipLength(clip, out length);
            controller.GetTCClipStartTime(clip, out start);
            controller.GetTCClipEndTime(clip, out end);
            return string.Join(" ", markIn, markOut, length, start, end);
        }

        [Fact]
        public void TrimsByFramesAndByTimecode()
        {
            // Trimming to frames 100 to 600 rebases the marks: mark in becomes 0 and mark out 500.
            // At 25 fps the length is 20 s, and the start moves 4 s later to 10:00:04:00.
            Assert.True(controller.TrimClip("Opener", 100, 600));
            Assert.Equal("0 500 00:00:20:00 10:00:04:00 10:00:24:00", Read("Opener"));
            // When trimming by timecode, the five seconds between the two timecodes come to 125
            // frames at 25 fps.
            Assert.True(controller.TrimClip("V:/news/sport/Goal", Timecode("20:15:35:00"), Timecode("20:15:40:00")));
            Assert.Equal("0 125 00:00:05:00 20:15:35:00 20:15:40:00", Read("V:/news/sport/Goal"));
            // Frame 900 lies past Opener's 750 frames, so this trim is refused; an unknown clip is
            // refused as well.
            Assert.False(controller.TrimClip("Opener", 0, 900));
            Assert.False(controller.TrimClip("Missing", 0, 10));
        }

        [Fact]
        public void CreatesSubclipsInAllFourForms()
        {
            Exception exception;
            // Frames 25 to 75 give 50 frames, or 2 s, starting 1 s after Opener's start.
            Assert.Equal("Sub1", controller.CreateSubclip("Opener", "Sub1", 25, 75));
            Assert.Equal("0 50 00:00:02:00 10:00:01:00 10:00:03:00", Read("Sub1"));
            // The overloads with an exception output return the new name like the plain ones. On
            // failure they return an empty string and set the exception.
            Assert.Equal("Sub2", controller.CreateSubclip("Opener", "Sub2", 0, 250, out exception));
            Assert.Equal("Sub3", controller.CreateSubclip("Opener", "Sub3", Timecode("10:00:10:00"), Timecode("10:00:20:00")));
            Assert.Equal("0 250 00:00:10:00 10:00:10:00 10:00:20:00", Read("Sub3"));
            Assert.Equal("Sub4", controller.CreateSubclip("Opener", "Sub4", Timecode("10:00:00:00"), Timecode("10:00:01:00"), out exception));

            // Each of these returns an empty string: equal in and out frames, an empty subclip
            // name, a name already in use (Sub1 from above) and a missing source clip. The last
            // case leaves no clip behind.
            Assert.Equal("", controller.CreateSubclip("Opener", "Sub5", 75, 75));
            Assert.Equal("", controller.CreateSubclip("Opener", "", 0, 75));
            Assert.Equal("", controller.CreateSubclip("Opener", "Sub1", 0, 75, out exception));
            Assert.NotNull(exception);
            Assert.Equal("", controller.CreateSubclip("Missing", "Sub6", Timecode("10:00:00:00"), Timecode("10:00:01:00")));
            Assert.False(controller.IsClipExist("Sub6"));
        }

        [Fact]
        public void JoinsTwoClipsInOrder()
        {
            Exception exception;
            // The joined clip takes its start from the first clip, so swapping the order moves the
            // start from Opener's 10:00:00:00 to Logo's 00:00:00:00. The 1050 frames, Opener's 750
            // plus Logo's 300, make 42 s at 25 fps.
            Assert.True(controller.CreateJoinClip("Opener", "Logo", "Joined"));
            Assert.Equal("0 1050 00:00:42:00 10:00:00:00 10:00:42:00", Read("Joined"));
            // Reusing the name Joined succeeds and replaces the earlier joined clip.
            Assert.True(controller.CreateJoinClip("Logo", "Opener", "Joined", out exception));
            Assert.Equal("0 1050 00:00:42:00 00:00:00:00 00:00:42:00", Read("Joined"));
            Assert.False(controller.CreateJoinClip("Opener", "Missing", "Joined2"));
            Assert.False(controller.IsClipExist("Joined2"));
        }

        [Fact]
        public void SetsTheThumbnailByFrameAndByTimecode()
        {
            int mark;
            Assert.True(controller.CreateThumbnail("Opener", 50));
            Assert.True(controller.GetThumbnailMark("Opener", out mark));
            Assert.Equal(50, mark);
            // A timecode thumbnail is stored as a frame offset from the clip start: 10:00:04:00
            // minus 10:00:00:00 is 4 s, or 100 frames.
            Assert.True(controller.CreateThumbnail("Opener", Timecode("10:00:04:00")));
            Assert.True(controller.GetThumbnailMark("Opener", out mark));
            Assert.Equal(100, mark);
            // Frame 751 is past Opener's last frame, so this thumbnail is refused.
            Assert.False(controller.CreateThumbnail("Opener", 751));
            Assert.False(controller.CreateThumbnail("Missing", 1));
        }

        [Fact]
        public void StripesTimecodeFromZero()
        {
            bool dropFrame;
            TC end;
            // Striping 2700 frames in drop-frame from zero ends at 00:01:30:02. Minute one skips
            // labels 00 and 01, so the 90 s of nominal frames reads two frames ahead.
            Assert.True(controller.StripeTimeCode("V:/news/Headlines", 2700, true));
            Assert.True(controller.GetDropFrameStatus("V:/news/Headlines", out dropFrame));
            Assert.True(dropFrame);
            Assert.True(controller.GetTCClipEndTime("V:/news/Headlines", out end));
            Assert.Equal("00:01:30:02", end.ToString());
            // One frame more than the previous count is refused, as is a missing clip.
            Assert.False(controller.StripeTimeCode("V:/news/Headlines", 2701, false));
            Assert.False(controller.StripeTimeCode("Missing", 10, false));
        }
    }

    public class TrackEditTests : ControllerTest
    {
        /// <summary>
        /// Returns the video and audio track counts from the clip attributes, ignoring whether the
        /// read succeeded.
        /// </summary>
        private uint[] Tracks(string clip)
        {
            SClipAttributes attributes;
            controller.GetClipAttributes(clip, out attributes);
            return new[] { attributes.uVideoTracks, attributes.uAudioTracks };
        }

        [Fact]
        public void AddsAndRemovesAudioTracks()
        {
            TC start = new TC(0);
            start.Assign("00:59:59:00");
            // Logo's audio count goes to two after adding from Opener and to three after adding
            // from Weather. The TC overload takes the source position as timecodes instead of
            // frame numbers.
            Assert.True(controller.AddAudioTrack("Logo", "Opener", 0, 100, 0));
            Assert.Equal(new uint[] { 1, 2 }, Tracks("Logo"));
            Assert.True(controller.AddAudioTrack("Logo", "Weather", start, 100, new TC(0)));
            Assert.Equal(new uint[] { 1, 3 }, Tracks("Logo"));
            Assert.True(controller.RemoveAllAudioTracks("Logo"));
            Assert.Equal(new uint[] { 1, 0 }, Tracks("Logo"));
            Assert.False(controller.AddAudioTrack("Missing", "Opener", 0, 100, 0));
        }

        [Fact]
        public void AddsAndRemovesKeyAndVideoTracks()
        {
            TC start = new TC(0);
            start.Assign("10:00:00:00");
            // A key track counts as a video track. Weather goes from one video track to two and
            // back again after removal, whichever overload adds it.
            Assert.True(controller.AddKeyTrack("Weather", "Logo", 0, 100, 0));
            Assert.Equal(new uint[] { 2, 1 }, Tracks("Weather"));
            Assert.True(controller.RemoveKeyTrack("Weather"));
            Assert.Equal(new uint[] { 1, 1 }, Tracks("Weather"));
            Assert.True(controller.AddKeyTrack("Weather", "Opener", start, 100, new TC(0)));
            Assert.Equal(new uint[] { 2, 1 }, Tracks("Weather"));
            // RemoveVideoTrack removes the added key track here too, restoring one video track.
            Assert.True(controller.RemoveVideoTrack("Weather"));
            Assert.Equal(new uint[] { 1, 1 }, Tracks("Weather"));
        }

        [Fact]
        public void EditsTracksInTheLayoutBeforeVersionEight()
        {
            // A version below eight makes the controller use its other track layout, and the same
            // edits must give the same counts.
            Server.SoftwareVersion = "7.4.2.1625";
            Assert.False(controller.IsVersionEight);
            Assert.True(controller.AddKeyTrack("Weather", "Logo", 0, 100, 0));
            Assert.Equal(new uint[] { 2, 1 }, Tracks("Weather"));
            Assert.True(controller.RemoveKeyTrack("Weather"));
            Assert.True(controller.RemoveAllAudioTracks("Weather"));
            Assert.Equal(new uint[] { 1, 0 }, Tracks("Weather"));
        }

        [Fact]
        public void ReadsTrackInformationOfBothLayouts()
        {
            // In this layout tracks carry no TrackNumber attribute, and video is told apart by
            // xsi:type. The expected output numbers the two video tracks 1 and 2 in order and the
            // audio track 0.
            List<CSTrackInfo> tracks = controller.ReadCSTrackInfor(
                "<Asset xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<Track xsi:type=\"VideoTrack\" TrackId=\"V1\"><Segment><HiResFormat><MediaFile FileName=\"clipV0\"/></HiResFormat></Segment></Track>" +
                "<Track xsi:type=\"VideoTrack\" TrackId=\"V2\"><Segment><HiResFormat><MediaFile FileName=\"clipV1\"/></HiResFormat></Segment></Track>" +
                "<Track xsi:type=\"AudioTrack\" TrackId=\"A1\"/></Asset>");
            Assert.Equal(new[] { "V1 1 True", "V2 2 True", "A1 0 False" }, tracks.Select(t => t.TrackId + " " + t.TrackNumber + " " + t.IsVideoTrack));

            // With the older version the PdrDB layout is read instead. TrackNumber comes from the
            // attribute and only PdrVideoTrack counts as video, so the timecode track is not
            // video.
            Server.SoftwareVersion = "7.4.2.1625";
            tracks = controller.ReadCSTrackInfor("<XML xmlns=\"PdrDB__1.0\"><Data><Movie>" +
                "<Track TrackType=\"PdrVideoTrack\" TrackId=\"V1\" TrackNumber=\"1\"/>" +
                "<Track TrackType=\"PdrAudioTrack\" TrackId=\"A1\" TrackNumber=\"1\"/>" +
                "<Track TrackType=\"PdrTimeCodeTrack\" TrackId=\"T1\" TrackNumber=\"1\"/></Movie></Data></XML>");
            Assert.Equal(new[] { "V1 1 True", "A1 1 False", "T1 1 False" }, tracks.Select(t => t.TrackId + " " + t.TrackNumber + " " + t.IsVideoTrack));
        }
    }
}
