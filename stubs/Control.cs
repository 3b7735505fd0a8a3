// Stand-in for the media server's SDK: channel control. Declares only the members that the
// library calls; a channel's controller plays out of the in-memory server in Server.cs.
using System;
using System.Linq;
using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.Control;
using MediaServerStandIn;

namespace GrassValley.Mseries.Control
{
    public interface ISimplePlayerRecorder
    {
        string State { get; }
        void Load(string uri);
        void CueStart();
        void Eject();
        void SetChannelProperty(string name, object value);
        object GetChannelProperty(string name);
        bool PlaybackEtoE { get; set; }
        void Dispose();
    }

    public interface ISimpleController
    {
        void GetStorage(string volume, out int size, out int free, ref string timeRemaining);
    }

    /// <summary>Thrown by a controller whose channel another proxy has taken since.</summary>
    public class StolenChannelException : Exception
    {
        public StolenChannelException(string message) : base(message)
        {
        }
    }
}

namespace MediaServerStandIn
{
    internal class ChannelController : ISimplePlayerRecorder, ISimpleController
    {
        private Channel m_channel;
        private AppServerMgrProxy m_proxy;

        public ChannelController(Channel channel, AppServerMgrProxy proxy)
        {
            m_channel = channel;
            m_proxy = proxy;
        }

        /// <summary>The channel, while it still answers to this controller's proxy.</summary>
        private Channel Owned()
        {
            if (m_channel.Owner != m_proxy)
                throw new StolenChannelException("Channel " + m_channel.Index + " was taken by another connection");
            return m_channel;
        }

        public string State
        {
            get { return Owned().State; }
        }

        public void Load(string uri)
        {
            Server.RequireClip(uri);
            Owned().LoadedUri = uri;
            m_channel.Position = 0;
            m_channel.State = "Loaded";
        }

        /// <summary>Cues the loaded clip at its mark-in.</summary>
        public void CueStart()
        {
            if (Owned().LoadedUri == "")
                throw new InvalidOperationException("Nothing loaded on channel " + m_channel.Index);
            m_channel.Position = Server.RequireClip(m_channel.LoadedUri).MarkIn;
            m_channel.State = "Cued";
        }

        public void Eject()
        {
            Owned().LoadedUri = "";
            m_channel.Position = 0;
            m_channel.State = "Eject";
        }

        /// <summary>channelDef is the configuration's; other properties are kept on the channel.</summary>
        public void SetChannelProperty(string name, object value)
        {
            if (string.Equals(name, "channelDef", StringComparison.OrdinalIgnoreCase))
                Owned().Element.SetAttribute("channelDef", value.ToString());
            else
                Owned().Properties[name] = value;
        }

        public object GetChannelProperty(string name)
        {
            if (string.Equals(name, "channelDef", StringComparison.OrdinalIgnoreCase))
                return Owned().Element.GetAttribute("channelDef");
            return Owned().Properties[name];
        }

        public bool PlaybackEtoE
        {
            get { return Owned().EtoE; }
            set { Owned().EtoE = value; }
        }

        /// <summary>Size and free space in hours, from the volume's capacity and the clips on it.</summary>
        public void GetStorage(string volume, out int size, out int free, ref string timeRemaining)
        {
            Owned();
            size = Server.RequireVolume(volume).CapacityHours;
            double freeSeconds = size * 3600.0 - Server.Clips.Where(c => c.Volume == volume).Sum(c => c.Seconds);
            free = (int)(freeSeconds / 3600);
            TimeSpan remaining = TimeSpan.FromSeconds(freeSeconds);
            timeRemaining = string.Format("{0:00}:{1:00}:{2:00}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
        }

        /// <summary>Releases the channel.</summary>
        public void Dispose()
        {
            if (m_channel.Owner == m_proxy)
                m_channel.Owner = null;
        }
    }
}
