// Stand-in for the media server: a clip as the server keeps it. There is no media, only the
// clip's record; the values that follow from others (timecode masks and strings, track counts)
// are derived here on every read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MediaServerStandIn
{
    internal class Clip
    {
        public string Volume, Bin, Name, AssetType = "Clip", Compression = "", Format = "";
        public uint MovieSize;
        public int Length, MarkIn, MarkOut, FirstFrame, ThumbnailMark, FileLength;
        public DateTime Created = DateTime.Now, Modified = DateTime.Now;
        public bool DropFrame, UnderConstruction;
        public List<Track> Tracks = new List<Track>();

        public static Clip Load(XElement c, string volume, string bin)
        {
            Clip clip = new Clip
            {
                Volume = volume, Bin = bin, Name = (string)c.Attribute("name"),
                MovieSize = (uint)c.Attribute("movieSize"), Length = (int)c.Attribute("maxLength"),
                MarkIn = (int)c.Attribute("markIn"), MarkOut = (int)c.Attribute("markOut"),
                ThumbnailMark = (int)c.Attribute("thumbnailMark"), FileLength = (int)c.Attribute("fileLength"),
                Created = (DateTime)c.Attribute("created"), Modified = (DateTime)c.Attribute("modified"),
                Compression = (string)c.Attribute("videoCompressionType"), Format = (string)c.Attribute("videoFormatStr"),
                DropFrame = (bool)c.Attribute("dropframe"), UnderConstruction = (bool)c.Attribute("underConstruction"),
                Tracks = c.Elements("Track").Select(t => new Track { Id = (string)t.Attribute("id"), Kind = (string)t.Attribute("kind") }).ToList()
            };
            clip.FirstFrame = clip.FramesOf((string)c.Attribute("firstTimecode"));
            return clip;
        }

        public Clip Copy()
        {
            Clip copy = (Clip)MemberwiseClone();
            copy.Tracks = new List<Track>(Tracks);
            copy.Created = copy.Modified = DateTime.Now;
            return copy;
        }

        private int Fps
        {
            get { return Format.Contains("25Hz") || Format.Contains("50Hz") ? 25 : 30; }
        }

        public double Seconds
        {
            get { return (double)Length / Fps; }
        }

        private bool IsDropFrame
        {
            get { return DropFrame && Fps == 30; }
        }

        /// <summary>hh, mm, ss and ff of a frame count, counted in drop frame where the clip is.</summary>
        private int[] Fields(int frames)
        {
            if (IsDropFrame)
                frames += 18 * (frames / 17982) + 2 * ((frames % 17982 - 2) / 1798);
            return new[] { frames / (Fps * 3600) % 24, frames / (Fps * 60) % 60, frames / Fps % 60, frames % Fps };
        }

        public string Text(int frames)
        {
            return string.Join(":", Fields(frames).Select(n => n.ToString("00")));
        }

        /// <summary>The packed BCD form, a byte each for hh, mm, ss and ff.</summary>
        public int Mask(int frames)
        {
            return Fields(frames).Aggregate(0, (mask, n) => (mask << 8) | (n / 10 << 4) | (n % 10));
        }

        public int FramesOf(string timecode)
        {
            int[] f = timecode.Split(':').Select(int.Parse).ToArray();
            if (f.Length != 4 || f[1] > 59 || f[2] > 59 || f[3] >= Fps)
                throw new FormatException("Bad timecode [" + timecode + "]");
            int minutes = f[0] * 60 + f[1];
            return (minutes * 60 + f[2]) * Fps + f[3] - (IsDropFrame ? 2 * (minutes - minutes / 10) : 0);
        }

        /// <summary>The share of the movie size that so many of the clip's frames take.</summary>
        public uint SizeOf(int frames)
        {
            return Length == 0 ? 0 : (uint)((long)MovieSize * frames / Length);
        }

        public int Count(string kind)
        {
            return Tracks.Count(t => t.Kind == kind);
        }

        /// <summary>A property by name, matched without regard to case; null for an unknown one.</summary>
        public object Get(string property, string host)
        {
            switch (property.ToLowerInvariant())
            {
                case "uri": return "edl/cmf//" + host + "/" + Volume + "/" + Bin + "/" + Name;
                case "name": return Name;
                case "assettype": return AssetType;
                case "moviesize": return MovieSize;
                case "maxlength": return Length;
                case "markin": return MarkIn;
                case "markout": return MarkOut;
                case "markinstr": return Text(FirstFrame + MarkIn);
                case "markoutstr": return Text(FirstFrame + MarkOut);
                case "firsttimecodemask": return Mask(FirstFrame);
                case "lasttimecodemask": return Mask(FirstFrame + Length);
                case "lengthstr": return Text(Length);
                case "thumbnailmark": return ThumbnailMark;
                case "created": return Created;
                case "modified": return Modified;
                case "numv": return Count("Video");
                case "numa": return Count("Audio");
                case "videocompressiontype": return Compression;
                case "videoformatstr": return Format;
                case "dropframe": return DropFrame;
                case "underconstruction": return UnderConstruction;
                case "filelength": return FileLength;
                default: return null;
            }
        }

        /// <summary>The clip's tracks in the layout of the server's software version.</summary>
        public string TrackXml()
        {
            StringBuilder xml = new StringBuilder();
            Dictionary<string, int> numbers = new Dictionary<string, int>();
            foreach (Track track in Tracks)
            {
                int number = numbers[track.Kind] = (numbers.ContainsKey(track.Kind) ? numbers[track.Kind] : 0) + 1;
                if (!Server.IsVersionEight)
                    xml.AppendFormat("<Track TrackType=\"{0}\" TrackId=\"{1}\" TrackNumber=\"{2}\"/>", track.Kind == "Timecode" ? "PdrTimeCodeTrack" : "Pdr" + track.Kind + "Track", track.Id, number);
                else if (track.Kind == "Video")
                    xml.AppendFormat("<Track xsi:type=\"VideoTrack\" TrackId=\"{0}\"><Segment><HiResFormat><MediaFile FileName=\"{1}V{2}\"/></HiResFormat></Segment></Track>", track.Id, Name, number - 1);
                else
                    xml.AppendFormat("<Track xsi:type=\"{0}Track\" TrackId=\"{1}\"/>", track.Kind, track.Id);
            }
            return Server.IsVersionEight
                ? "<Asset xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" + xml + "</Asset>"
                : "<XML xmlns=\"PdrDB__1.0\"><Data><Movie>" + xml + "</Movie></Data></XML>";
        }
    }
}
