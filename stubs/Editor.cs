// Stand-in for the media server's SDK: the clip and track editors. Declares only the members that
// the library calls (and StripeTimecode, which StripeTimeCode needs); edits change the clip's
// record in the in-memory store in Server.cs.
using System;
using System.Linq;
using System.Xml;
using GrassValley.Mseries.Editor;
using MediaServerStandIn;

namespace GrassValley.Mseries.Editor
{
    public interface ISimpleEditor
    {
        void SetMarkIn(int frame);
        void SetMarkIn(string timecode);
        void SetMarkOut(int frame);
        void SetMarkOut(string timecode);
        void EraseUnusedMedia();
        void CreateThumbnail(int frame);
        void CreateThumbnail(string timecode);
        string CreateSubclip(string newUri, int markIn, int markOut);
        string CreateSubclip(string newUri, string markIn, string markOut);
        void InsertEdit(string sourceUri, string tracks, int markIn, int markOut, int offset);
        void StripeTimecode(string startTimecode, int frames, bool dropFrame);
        void GetXml(string options, out string xml);
        void Detach();
    }

    public interface ITrackEditor
    {
        void AddTrack(string sourceUri, string trackId, int markIn, int markOut, int offset, out int index, out string newTrackId);
        void AddTrack(string sourceUri, string trackId, string markIn, int markOut, string offset, out int index, out string newTrackId);
        void DeleteTrack(string trackId);
        void ReplaceTrack(string sourceUri, int markIn, int markOut, int offset, string tracksXml);
        void ReplaceTrack(string sourceUri, string markIn, string markOut, string offset, string tracksXml);
        void ReplaceTrack(string sourceUri, string markIn, int markOut, string offset, string tracksXml);
    }
}

namespace MediaServerStandIn
{
    internal class ClipEditor : ISimpleEditor, ITrackEditor, IDisposable
    {
        private Clip m_clip;
        private int m_nRecord;  // the record point, where the next insert goes

        /// <summary>On a clip that does not exist yet the editor holds a new empty one, stored at its first insert.</summary>
        public ClipEditor(string uri)
        {
            m_clip = Server.FindClip(uri);
            if (m_clip == null)
            {
                m_clip = new Clip();
                Server.Place(m_clip, Server.After(uri, 4));
            }
        }

        private Clip Stored()
        {
            if (!Server.Clips.Contains(m_clip))
                throw new InvalidOperationException("No such asset [" + m_clip.Name + "]");
            return m_clip;
        }

        private int Frame(int frame)
        {
            if (frame < 0 || frame > Stored().Length)
                throw new ArgumentOutOfRangeException("frame", frame, "Outside the clip");
            return frame;
        }

        /// <summary>A timecode on the clip's own timecode, as a frame offset from its start.</summary>
        private int Frame(string timecode)
        {
            return Frame(Offset("", timecode));
        }

        /// <summary>This clip for "", else the source clip at that uri.</summary>
        private Clip Source(string uri)
        {
            return uri == "" ? Stored() : Server.RequireClip(uri);
        }

        private int Offset(string uri, string timecode)
        {
            Clip clip = Source(uri);
            return clip.FramesOf(timecode) - clip.FirstFrame;
        }

        private void Scale(Clip clip, int newLength)
        {
            clip.MovieSize = clip.SizeOf(newLength);
            clip.Length = newLength;
            clip.Modified = DateTime.Now;
        }

        public void SetMarkIn(int frame) { m_clip.MarkIn = Frame(frame); }
        public void SetMarkIn(string timecode) { m_clip.MarkIn = Frame(timecode); }
        public void SetMarkOut(int frame) { m_clip.MarkOut = Frame(frame); }
        public void SetMarkOut(string timecode) { m_clip.MarkOut = Frame(timecode); }
        public void CreateThumbnail(int frame) { m_clip.ThumbnailMark = Frame(frame); }
        public void CreateThumbnail(string timecode) { m_clip.ThumbnailMark = Frame(timecode); }

        /// <summary>Keeps only the media between the marks.</summary>
        public void EraseUnusedMedia()
        {
            Clip clip = Stored();
            if (clip.MarkOut < clip.MarkIn)
                throw new InvalidOperationException("Mark out is before mark in");
            clip.FirstFrame += clip.MarkIn;
            clip.ThumbnailMark = Math.Max(0, Math.Min(clip.ThumbnailMark - clip.MarkIn, clip.MarkOut - clip.MarkIn));
            Scale(clip, clip.MarkOut - clip.MarkIn);
            clip.MarkOut = clip.Length;
            clip.MarkIn = 0;
        }

        public string CreateSubclip(string newUri, int markIn, int markOut)
        {
            if (Frame(markOut) <= Frame(markIn))
                throw new ArgumentException("Mark out is not after mark in");
            Clip sub = m_clip.Copy();
            sub.FirstFrame += markIn;
            Scale(sub, markOut - markIn);
            sub.MarkIn = sub.ThumbnailMark = 0;
            sub.MarkOut = sub.Length;
            Server.Place(sub, Server.After(newUri, 4));
            Server.Clips.Add(sub);
            return sub.Name;
        }

        public string CreateSubclip(string newUri, string markIn, string markOut)
        {
            return CreateSubclip(newUri, Frame(markIn), Frame(markOut));
        }

        /// <summary>Inserts that range of the source at the record point plus offset; the record point
        /// moves past it. An empty clip takes the source's format with its first insert.</summary>
        public void InsertEdit(string sourceUri, string tracks, int markIn, int markOut, int offset)
        {
            Clip source = Server.RequireClip(sourceUri);
            int from = Math.Max(markIn, 0), to = Math.Min(markOut, source.Length), at = m_nRecord + offset;
            if (to < from || at < 0 || at > m_clip.Length)
                throw new ArgumentOutOfRangeException("markIn", "Range outside the clips");
            if (m_clip.Length == 0)
            {
                m_clip.Format = source.Format;
                m_clip.Compression = source.Compression;
                m_clip.DropFrame = source.DropFrame;
                m_clip.FirstFrame = source.FirstFrame + from;
                m_clip.Tracks = source.Tracks.ToList();
            }
            m_clip.MovieSize += source.SizeOf(to - from);
            m_clip.Length += to - from;
            if (m_clip.MarkOut >= at)
                m_clip.MarkOut += to - from;
            m_clip.Modified = DateTime.Now;
            m_nRecord = at + to - from;
            if (!Server.Clips.Contains(m_clip))
                Server.Clips.Add(m_clip);
        }

        /// <summary>Stripes a continuous timecode from startTimecode over the first frames of the clip.</summary>
        public void StripeTimecode(string startTimecode, int frames, bool dropFrame)
        {
            Frame(frames);
            m_clip.DropFrame = dropFrame;
            m_clip.FirstFrame = m_clip.FramesOf(startTimecode);
            m_clip.Modified = DateTime.Now;
        }

        public void GetXml(string options, out string xml)
        {
            xml = m_clip.TrackXml();
        }

        public void Detach()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>Copies that track of the source into this clip under a new id.</summary>
        public void AddTrack(string sourceUri, string trackId, int markIn, int markOut, int offset, out int index, out string newTrackId)
        {
            Track track = Server.RequireClip(sourceUri).Tracks.FirstOrDefault(t => t.Id == trackId);
            if (track == null)
                throw new ArgumentException("No such track [" + trackId + "]");
            int number = 1;
            while (Stored().Tracks.Any(t => t.Id == track.Kind[0] + number.ToString()))
                number++;
            newTrackId = track.Kind[0] + number.ToString();
            m_clip.Tracks.Add(new Track { Id = newTrackId, Kind = track.Kind });
            index = m_clip.Tracks.Count - 1;
        }

        public void AddTrack(string sourceUri, string trackId, string markIn, int markOut, string offset, out int index, out string newTrackId)
        {
            AddTrack(sourceUri, trackId, Offset(sourceUri, markIn), markOut, m_clip.FramesOf(offset), out index, out newTrackId);
        }

        public void DeleteTrack(string trackId)
        {
            if (Stored().Tracks.RemoveAll(t => t.Id == trackId) == 0)
                throw new ArgumentException("No such track [" + trackId + "]");
            m_clip.Modified = DateTime.Now;
        }

        /// <summary>Checks the selection; nothing reads a replacement back, so nothing more is kept.</summary>
        public void ReplaceTrack(string sourceUri, int markIn, int markOut, int offset, string tracksXml)
        {
            Source(sourceUri);
            XmlDocument selection = new XmlDocument();
            selection.LoadXml(tracksXml);
            if (selection.SelectNodes("/Movie/Track").Count == 0 || markOut < markIn)
                throw new ArgumentException("Bad track selection [" + tracksXml + "]");
        }

        public void ReplaceTrack(string sourceUri, string markIn, string markOut, string offset, string tracksXml)
        {
            ReplaceTrack(sourceUri, Offset(sourceUri, markIn), Offset(sourceUri, markOut), m_clip.FramesOf(offset), tracksXml);
        }

        public void ReplaceTrack(string sourceUri, string markIn, int markOut, string offset, string tracksXml)
        {
            ReplaceTrack(sourceUri, Offset(sourceUri, markIn), markOut, m_clip.FramesOf(offset), tracksXml);
        }
    }
}
