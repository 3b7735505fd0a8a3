/*
 * Exercises the controller's channel and system configuration accessors against the configuration
 * the server holds after reset. Each setter is followed by its getter or by an XPath Exists query,
 * which shows where the value landed. Channels 1 and 2 are compared through the capability checks
 * and codec limits. Channel 9 has no configuration and shows how reads and writes behave when
 * nothing matches. The system case reads, validates and then replaces the whole configuration
 * document.
 */
using System;
using Xunit;

namespace MediaServerChannelController.Tests
{
    public class ChannelConfigTests : ControllerTest
    {
        [Fact]
        public void SettersWriteWhatGettersReadForEveryElementKind()
        {
            // The default is read before any write, so the later pillar result proves the setter
            // changed the value rather than matching what was already there.
            Assert.Equal("bars", controller.GetAspectRatioConversionMode(1));
            Assert.True(controller.SetAspectRatioConversionMode(1, "pillar"));
            Assert.True(controller.SetStillPlayMode(1, "field"));
            Assert.True(controller.SetTestMode(1, "bars"));
            Assert.True(controller.SetVideoOutputFormat(1, "720p_59_94"));
            // Joining the getters into one string compares four element kinds in a single
            // assertion, and a wrong value shows up in its own position.
            Assert.Equal("pillar field bars 720p_59_94", string.Join(" ", controller.GetAspectRatioConversionMode(1), controller.GetStillPlayMode(1), controller.GetTestMode(1), controller.GetVideoOutputFormat(1)));
            Assert.True(controller.SetVITCLine1(1, 18));
            Assert.True(controller.SetVITCLine2(1, 20));
            Assert.True(controller.SetVideoSampleOffset(1, 3));
            Assert.True(controller.SetVideoLineOffset(1, 4));
            Assert.True(controller.SetVideoFieldOffset(1, 1));
            Assert.True(controller.SetVideoSubpixelOffset(1, 5));
            // Integer setters and getters round-trip here. The expected array lists the values in
            // the order they were set: the VITC lines first, then the offsets.
            Assert.Equal(new[] { 18, 20, 3, 4, 1, 5 }, new[] { controller.GetVITCLine1(1), controller.GetVITCLine2(1), controller.GetVideoSampleOffset(1), controller.GetVideoLineOffset(1), controller.GetVideoFieldOffset(1), controller.GetVideoSubpixelOffset(1) });
            Assert.True(controller.SetHDComponentType(1, "YUV"));
            Assert.True(controller.SetVideoInputFormat(1, "720p_59_94"));
            Assert.True(controller.SetCompressionFormat(1, "Avci"));
            Assert.True(controller.SetMPEGChromaFormat(1, "420"));
            Assert.True(controller.SetMPEGDataRate(1, "35"));
            Assert.True(controller.SetAVCIDataRate(1, "50"));
            Assert.True(controller.SetAVCICompressionFormat(1, "AVCI50"));
            Assert.True(controller.SetXdcamDataRate(1, "35"));
            Assert.True(controller.SetDefaultAfd(1, "2"));
            Assert.True(controller.SetDefaultAfdHd(1, "3"));
            // The AVCI compression format has no getter among these calls, so the next line checks
            // it with an XPath instead.
            Assert.Equal("YUV 720p_59_94 Avci 420 35 50 35 2 3", string.Join(" ", controller.GetHDComponentType(1), controller.GetVideoInputFormat(1), controller.GetCompressionFormat(1), controller.GetMPEGChromaFormat(1), controller.GetMPEGDataRate(1), controller.GetAVCIDataRate(1), controller.GetXdcamDataRate(1), controller.GetDefaultAfd(1), controller.GetDefaultAfdHd(1)));
            // Exists runs an XPath over the configuration document. This query shows the AVCI
            // compression format is stored as an attribute on an Avci element.
            Assert.True(controller.Exists("//Avci[@compressionFormat=\"AVCI50\"]"));
            Assert.True(controller.SetTimerMode(1, "external"));
            Assert.True(controller.SetCurrentTcInput(1, "VITC"));
            Assert.True(controller.SetGeneratorMode(1, "jam"));
            Assert.True(controller.SetFieldPerRiff(1, "2"));
            Assert.True(controller.SetChannelType(1, "Player"));
            Assert.True(controller.SetChannelDef(1, "KeyFillPlayer"));
            Assert.Equal("external VITC jam 2 Player KeyFillPlayer", string.Join(" ", controller.GetTimerMode(1), controller.GetCurrentTcInput(1), controller.GetGeneratorMode(1), controller.GetFieldPerRiff(1), controller.GetChannelType(1), controller.GetChannelDef(1)));
            // Anc data starts out assigned on channel 1, so setting it to false and reading it
            // back shows the flag really flips.
            Assert.True(controller.GetAncDataAssigned(1));
            Assert.True(controller.SetAncDataAssigned(1, false));
            Assert.False(controller.GetAncDataAssigned(1));
        }

        [Fact]
        public void AChannelThatIsNotConfiguredGetsNothing()
        {
            // A setter on an unknown channel still returns true, yet nothing is written. The
            // getters fall back to an empty string and zero, and no Channel element with index 9
            // appears.
            Assert.True(controller.SetStillPlayMode(9, "field"));
            Assert.Equal("", controller.GetStillPlayMode(9));
            Assert.Equal(0, controller.GetVITCLine1(9));
            Assert.False(controller.Exists("//Channel[@channelIndex=\"9\"]"));
        }

        [Fact]
        public void HasChecksAndCodecLimitsTellTheChannelsApart()
        {
            // Each check takes a channel number. Applying them all to channels 1 and 2 gives two
            // rows that are exact opposites: channel 1 has the 720p and 1080i formats and output
            // interpolation, and channel 2 has only PAL.
            Func<int, bool>[] checks = { controller.HasInputFormatPAL, controller.HasInputFormat720p, controller.HasInputFormat1080i, controller.HasOutputFormatPAL, controller.HasOutputFormat720p, controller.HasOutputFormat1080i, controller.HasVideoOutputInterpolation };
            Assert.Equal(new[] { false, true, true, false, true, true, true }, Array.ConvertAll(checks, check => check(1)));
            Assert.Equal(new[] { true, false, false, true, false, false, false }, Array.ConvertAll(checks, check => check(2)));
            // The MPEG ceiling is 80 on channel 1. The SD ceiling is 50 there and 25 on channel 2.
            Assert.Equal(80, controller.GetMaxMpegDataRate(1));
            Assert.Equal(50, controller.GetMaxSDDataRate(1));
            Assert.Equal(25, controller.GetMaxSDDataRate(2));
            // Channel 2 yields an empty list, but the unconfigured channel 9 yields null, so
            // callers must handle both results.
            Assert.Equal(1, controller.GetSloMoRecorderNodeList(1).Count);
            Assert.Equal(2, controller.GetCamKeyFillPlayerRecorderNodeList(1).Count);
            Assert.Equal(0, controller.GetCamKeyFillPlayerRecorderNodeList(2).Count);
            Assert.Null(controller.GetSloMoRecorderNodeList(9));
        }

        [Fact]
        public void SetsTheAudioTestModeOnEveryOutputOfTheChannel()
        {
            Assert.True(controller.SetAudioTestMode(1, "tone"));
            // AOUT1 and AOUT2 take the new mode. AOUT3 stays off, which shows the setter does not
            // rewrite every AudioOutput element in the document.
            Assert.True(controller.Exists("//AudioOutput[@id=\"AOUT1\" and @testMode=\"tone\"]"));
            Assert.True(controller.Exists("//AudioOutput[@id=\"AOUT2\" and @testMode=\"tone\"]"));
            Assert.True(controller.Exists("//AudioOutput[@id=\"AOUT3\" and @testMode=\"off\"]"));
        }
    }

    public class SystemConfigTests : ControllerTest
    {
        [Fact]
        public void ReadsValidatesAndReplacesTheConfiguration()
        {
            // These values, read before the replacement, are the baseline that a refused
            // SetConfigXml must leave unchanged.
            Assert.Equal("NTSC", controller.GetVideoReference());
            Assert.Equal("MS-4000", controller.GetSystemModel());
            string config = "<Config><System model=\"MS-5000\"><SystemVideoReference referenceStandard=\"PAL\"/></System></Config>";
            // Validation needs a well-formed document whose root is Config. A different root and
            // an unclosed element are both refused.
            Assert.True(controller.ValidateConfigXml(config));
            Assert.False(controller.ValidateConfigXml("<Settings/>"));
            Assert.False(controller.ValidateConfigXml("<Config>"));
            // A refused replacement keeps the old model in place.
            Assert.False(controller.SetConfigXml("<Settings/>"));
            Assert.Equal("MS-4000", controller.GetSystemModel());
            Assert.True(controller.SetConfigXml(config));
            Assert.Equal("MS-5000", controller.GetSystemModel());
            Assert.Equal("PAL", controller.GetVideoReference());
            // The new document has no channels, so channel 1 lookups now return an empty string;
            // the configuration was replaced, not merged.
            Assert.Equal("", controller.GetChannelDef(1));
        }
    }
}
