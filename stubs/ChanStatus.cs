// Stand-in for the media server's SDK: channel status. Declares only the members that the library
// calls; every status is read from the in-memory server in Server.cs.
using System;
using GrassValley.Mseries.ChanStatus;

namespace GrassValley.Mseries.ChanStatus
{
    public interface IChanStatus
    {
        object GetStatus(string name);
    }
}

namespace MediaServerStandIn
{
    internal class ChannelStatus : IChanStatus, IDisposable
    {
        private Channel m_channel;

        public ChannelStatus(Channel channel)
        {
            m_channel = channel;
        }

        public object GetStatus(string name)
        {
            Clip clip = m_channel.LoadedUri == "" ? null : Server.FindClip(m_channel.LoadedUri);
            int frame = clip == null ? 0 : clip.FirstFrame + m_channel.Position;
            switch (name.ToLowerInvariant())
            {
                case "asseturi": return m_channel.LoadedUri;
                case "referencepresent":
                case "referencelocked": return Server.Config.SelectSingleNode("Config/System/SystemVideoReference/@referenceStandard[. != '']") != null;
                case "ancvitcpresent":
                case "ancltcpresent": return m_channel.Element.SelectSingleNode("AncData[@assigned='true']") != null;
                case "channeloffline": return false;
                case "timecode": return clip == null ? 0 : clip.Mask(frame);
                case "timecodestr": return clip == null ? "00:00:00:00" : clip.Text(frame);
                default: return null;
            }
        }

        public void Dispose()
        {
        }
    }
}
