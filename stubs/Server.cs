// Stand-in for the media server, a device that is not here. It plays the server in this process:
// the state below starts from Server.xml and Config.xml beside this file, lives in memory, and
// every SDK call in this folder answers from it. All proxies in one process see this one server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using GrassValley.Mseries.AppServer;

namespace MediaServerStandIn
{
    public static class Server
    {
        /// <summary>Reported as the software version; tests may set an older one.</summary>
        public static string SoftwareVersion;
        internal static string BoardInfo;
        /// <summary>Raised by every restart; what was made before it is stale.</summary>
        internal static int Generation { get; private set; }
        internal static XmlDocument Config;
        internal static string CurrentVolume, CurrentBin;
        internal static List<Volume> Volumes = new List<Volume>();
        internal static List<Clip> Clips = new List<Clip>();
        internal static Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        internal static Dictionary<int, XfrItem> XfrItems = new Dictionary<int, XfrItem>();
        private static List<XElement> s_channelData;
        private static int s_nLastHandle;

        static Server()
        {
            Reset();
        }

        /// <summary>Puts the server back to the state of its data files.</summary>
        public static void Reset()
        {
            XElement data = XElement.Load(Resource("Server.xml"));
            Config = new XmlDocument();
            Config.Load(Resource("Config.xml"));
            SoftwareVersion = (string)data.Attribute("softwareVersion");
            BoardInfo = (string)data.Attribute("boardInfo");
            Volumes.Clear();
            Clips.Clear();
            Channels.Clear();
            XfrItems.Clear();
            foreach (XElement v in data.Elements("Volume"))
            {
                Volume volume = new Volume { Name = (string)v.Attribute("name"), CapacityHours = (int)v.Attribute("capacityHours") };
                if (v.Attribute("currentBin") != null)
                {
                    CurrentVolume = volume.Name;
                    CurrentBin = (string)v.Attribute("currentBin");
                }
                foreach (XElement b in v.Elements("Bin"))
                {
                    string bin = (string)b.Attribute("name");
                    volume.Bins.Add(bin);
                    Clips.AddRange(b.Elements("Clip").Select(c => Clip.Load(c, volume.Name, bin)));
                }
                Volumes.Add(volume);
            }
            s_channelData = data.Elements("Channel").ToList();
        }

        private static Stream Resource(string name)
        {
            return typeof(Server).Assembly.GetManifestResourceStream(name);
        }

        internal static bool IsThisMachine(string host)
        {
            IPAddress address;
            return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address));
        }

        internal static int NewHandle()
        {
            return ++s_nLastHandle;
        }

        /// <summary>The part of a path after its n-th slash: the volume path of a uri.</summary>
        internal static string After(string path, int slashes)
        {
            int index = -1;
            for (int n = 0; n < slashes; n++)
            {
                index = path.IndexOf('/', index + 1);
                if (index == -1)
                    throw new ArgumentException("Malformed path [" + path + "]");
            }
            return path.Substring(index + 1);
        }

        /// <summary>Splits "V:/bin/sub/name" into volume, bin path and last name.</summary>
        internal static void Split(string path, out string volume, out string bin, out string name)
        {
            int first = path.IndexOf('/'), last = path.LastIndexOf('/');
            if (first == -1)
                throw new ArgumentException("Malformed path [" + path + "]");
            volume = path.Substring(0, first);
            bin = first == last ? "" : path.Substring(first + 1, last - first - 1);
            name = path.Substring(last + 1);
        }

        /// <summary>Volume and bin of a bin address "V:/news/sport" or "V:".</summary>
        internal static void SplitBin(string path, out string volume, out string bin)
        {
            int first = path.IndexOf('/');
            volume = first == -1 ? path : path.Substring(0, first);
            bin = first == -1 ? null : path.Substring(first + 1);
        }

        internal static Volume RequireVolume(string name)
        {
            Volume volume = Volumes.FirstOrDefault(v => v.Name == name);
            if (volume == null)
                throw new ArgumentException("No such volume [" + name + "]");
            return volume;
        }

        internal static bool HasBin(string volume, string bin)
        {
            return Volumes.Any(v => v.Name == volume && v.Bins.Contains(bin));
        }

        internal static void RequireBin(string volume, string bin)
        {
            if (!HasBin(volume, bin))
                throw new ArgumentException("No such bin [" + volume + "/" + bin + "]");
        }

        internal static string Parent(string bin)
        {
            int last = bin.LastIndexOf('/');
            return last == -1 ? null : bin.Substring(0, last);
        }

        internal static bool IsInside(string bin, string outer)
        {
            return bin == outer || bin.StartsWith(outer + "/");
        }

        internal static Clip FindClip(string volume, string bin, string name)
        {
            return Clips.FirstOrDefault(c => c.Volume == volume && c.Bin == bin && c.Name == name);
        }

        /// <summary>The clip at a uri such as "edl/cmf//host/V:/bin/clip", or null.</summary>
        internal static Clip FindClip(string uri)
        {
            string volume, bin, name;
            Split(After(uri, 4), out volume, out bin, out name);
            return FindClip(volume, bin, name);
        }

        internal static Clip RequireClip(string uri)
        {
            Clip clip = FindClip(uri);
            if (clip == null)
                throw new ArgumentException("No such asset [" + uri + "]");
            return clip;
        }

        /// <summary>Gives the clip the place that a volume path names, refusing a taken name.</summary>
        internal static void Place(Clip clip, string path)
        {
            string volume, bin, name;
            Split(path, out volume, out bin, out name);
            RequireBin(volume, bin);
            if (name == "" || FindClip(volume, bin, name) != null)
                throw new ArgumentException("Asset name not available [" + path + "]");
            clip.Volume = volume;
            clip.Bin = bin;
            clip.Name = name;
            clip.Modified = DateTime.Now;
        }

        internal static void RenameBin(string binUri, string newName)
        {
            string volume, bin;
            SplitBin(After(binUri, 4), out volume, out bin);
            RequireBin(volume, bin);
            string newBin = Parent(bin) == null ? newName : Parent(bin) + "/" + newName;
            if (newName == "" || HasBin(volume, newBin))
                throw new ArgumentException("Bin name not available [" + newBin + "]");
            List<string> bins = RequireVolume(volume).Bins;
            for (int i = 0; i < bins.Count; i++)
            {
                if (IsInside(bins[i], bin))
                    bins[i] = newBin + bins[i].Substring(bin.Length);
            }
            foreach (Clip clip in Clips.Where(c => c.Volume == volume && IsInside(c.Bin, bin)))
                clip.Bin = newBin + clip.Bin.Substring(bin.Length);
            if (CurrentVolume == volume && IsInside(CurrentBin, bin))
                CurrentBin = newBin + CurrentBin.Substring(bin.Length);
        }

        /// <summary>The channel of that index while the configuration has it, else null.</summary>
        internal static Channel FindChannel(int index)
        {
            XmlElement element = (XmlElement)Config.SelectSingleNode(string.Format("//Channel[@channelIndex=\"{0}\"]", index));
            if (element == null)
                return null;
            Channel channel;
            if (!Channels.TryGetValue(index, out channel))
            {
                channel = new Channel { Index = index };
                XElement data = s_channelData.FirstOrDefault(c => (int)c.Attribute("index") == index);
                if (data != null)
                {
                    foreach (XAttribute a in data.Attributes().Where(a => a.Name != "index"))
                        channel.Properties[a.Name.LocalName] = a.Value;
                }
                Channels[index] = channel;
            }
            channel.Element = element;
            return channel;
        }

        internal static Channel RequireChannel(int index)
        {
            Channel channel = FindChannel(index);
            if (channel == null)
                throw new ArgumentException("No such channel [" + index + "]");
            return channel;
        }

        /// <summary>The server restarts: channels eject and every connection made before ends.</summary>
        internal static void Restart()
        {
            Generation++;
            foreach (Channel channel in Channels.Values)
            {
                channel.LoadedUri = "";
                channel.State = "Eject";
                channel.Owner = null;
            }
        }

        internal static bool IsVersionEight
        {
            get { return new Version(SoftwareVersion).Major >= 8; }
        }
    }

    internal class Volume
    {
        public string Name;
        public int CapacityHours;
        public List<string> Bins = new List<string>();
    }

    internal class Track
    {
        public string Id, Kind;
    }

    internal class Channel
    {
        public int Index;
        public XmlElement Element;
        public string LoadedUri = "", State = "Eject";
        public int Position;
        public bool EtoE;
        public AppServerMgrProxy Owner;
        public Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    internal class XfrItem
    {
        public int State, Percentage, ErrorCode;
        public string Source, Destination, Kind;
    }
}
