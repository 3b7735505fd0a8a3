// Stand-in for the media server's SDK: the media manager. Declares only the members that the
// library calls; every call reads or changes the in-memory store in Server.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GrassValley.Mseries.Editor;
using MediaServerStandIn;

namespace GrassValley.Mseries.MediaMgr
{
    public interface IMediaMgr
    {
        void GetCurrentBin(ref string volume, ref string bin);
        int EnumerateVolumes(ref int numResults);
        int EnumerateBins(string path, ref int numResults);
        int EnumerateAssets(string volume, string bin, ref int numResults);
        void GetResultProperty(int handle, string properties, int start, int count, out int received, out object values);
        void CloseResults(int handle);
        object GetProperty(string uri, string properties);
        object GetThumbnail(string uri);
        bool AssetExists(string uri);
        void DeleteAsset(string uri);
        void RenameAsset(string uri, string newName);
        void MoveAsset(string uri, string newUri);
        void CopyAsset(string uri, string newUri);
        bool BinExists(string binUri);
        void CreateBin(string volume, string bin);
        void RenameBin(string binUri, string newName);
        void DeleteBin(string volume, string bin);
        ISimpleEditor CreateEditor(string uri);
        void Dispose();
    }

    public interface IMediaMgr3 : IMediaMgr
    {
        int InvokeConsolidateMedia(string uri);
        int InvokeRenameBin(string binUri, string newName);
        void GetAsyncStatus(int handle, out int percentage, out string currentUri, out int errorCount);
        void CloseAsyncOp(int handle, out object errors, out object errorUris);
    }
}

namespace MediaServerStandIn
{
    internal class MediaManager : GrassValley.Mseries.MediaMgr.IMediaMgr3
    {
        private class AsyncOp
        {
            public string Uri;
            public List<string> Errors = new List<string>();
            public int Tracks, Gathered;
        }

        private string m_strHost;
        private int m_nGeneration = Server.Generation;
        private Dictionary<int, List<object>> m_results = new Dictionary<int, List<object>>();
        private Dictionary<int, AsyncOp> m_asyncOps = new Dictionary<int, AsyncOp>();

        public MediaManager(string host)
        {
            m_strHost = host;
        }

        /// <summary>A manager made before a restart has lost its service.</summary>
        private void Check()
        {
            if (m_nGeneration != Server.Generation)
                throw new InvalidOperationException("Requested Service not found: the media manager was lost in a restart");
        }

        private int Results(IEnumerable<object> items, ref int numResults)
        {
            List<object> list = items.ToList();
            numResults = list.Count;
            int handle = Server.NewHandle();
            m_results[handle] = list;
            return handle;
        }

        public void GetCurrentBin(ref string volume, ref string bin)
        {
            Check();
            volume = Server.CurrentVolume;
            bin = Server.CurrentBin;
        }

        public int EnumerateVolumes(ref int numResults)
        {
            Check();
            return Results(Server.Volumes.Select(v => v.Name), ref numResults);
        }

        /// <summary>"V:" gives the top bins, "V:/news" the bins inside news, as paths under the volume.</summary>
        public int EnumerateBins(string path, ref int numResults)
        {
            Check();
            string volume, bin;
            Server.SplitBin(path, out volume, out bin);
            if (bin != null)
                Server.RequireBin(volume, bin);
            return Results(Server.RequireVolume(volume).Bins.Where(b => Server.Parent(b) == bin), ref numResults);
        }

        public int EnumerateAssets(string volume, string bin, ref int numResults)
        {
            Check();
            Server.RequireBin(volume, bin);
            return Results(Server.Clips.Where(c => c.Volume == volume && c.Bin == bin), ref numResults);
        }

        /// <summary>One property gives its values; several, joined with '+', give a row of values each.</summary>
        public void GetResultProperty(int handle, string properties, int start, int count, out int received, out object values)
        {
            Check();
            string[] names = properties.Split('+');
            List<object> page = m_results[handle].Skip(start).Take(count).ToList();
            Func<object, string, object> value = (item, name) => item is Clip ? ((Clip)item).Get(name, m_strHost) : item;
            received = page.Count;
            values = names.Length == 1
                ? page.Select(item => value(item, names[0])).ToArray()
                : page.Select(item => (object)names.Select(name => value(item, name)).ToArray()).ToArray();
        }

        public void CloseResults(int handle)
        {
            Check();
            if (!m_results.Remove(handle))
                throw new ArgumentException("Unknown result handle [" + handle + "]");
        }

        public object GetProperty(string uri, string properties)
        {
            Check();
            Clip clip = Server.RequireClip(uri);
            string[] names = properties.Split('+');
            return names.Length == 1 ? clip.Get(names[0], m_strHost) : names.Select(name => clip.Get(name, m_strHost)).ToArray();
        }

        /// <summary>There is no media, so every thumbnail is a blank grey image (PGM).</summary>
        public object GetThumbnail(string uri)
        {
            Check();
            Server.RequireClip(uri);
            byte[] header = Encoding.ASCII.GetBytes("P5 96 54 255\n");
            return header.Concat(Enumerable.Repeat((byte)128, 96 * 54)).ToArray();
        }

        public bool AssetExists(string uri)
        {
            Check();
            return Server.FindClip(uri) != null;
        }

        public void DeleteAsset(string uri)
        {
            Check();
            Server.Clips.Remove(Server.RequireClip(uri));
        }

        public void RenameAsset(string uri, string newName)
        {
            Check();
            Clip clip = Server.RequireClip(uri);
            Server.Place(clip, clip.Volume + "/" + clip.Bin + "/" + newName);
        }

        public void MoveAsset(string uri, string newUri)
        {
            Check();
            Server.Place(Server.RequireClip(uri), Server.After(newUri, 4));
        }

        public void CopyAsset(string uri, string newUri)
        {
            Check();
            Clip copy = Server.RequireClip(uri).Copy();
            Server.Place(copy, Server.After(newUri, 4));
            Server.Clips.Add(copy);
        }

        public bool BinExists(string binUri)
        {
            Check();
            string volume, bin;
            Server.SplitBin(Server.After(binUri, 4), out volume, out bin);
            return Server.HasBin(volume, bin);
        }

        public void CreateBin(string volume, string bin)
        {
            Check();
            if (bin == "" || Server.HasBin(volume, bin))
                throw new ArgumentException("Bin name not available [" + bin + "]");
            if (Server.Parent(bin) != null)
                Server.RequireBin(volume, Server.Parent(bin));
            Server.RequireVolume(volume).Bins.Add(bin);
        }

        public void RenameBin(string binUri, string newName)
        {
            Check();
            Server.RenameBin(binUri, newName);
        }

        /// <summary>Deletes the bin with the bins and clips inside it.</summary>
        public void DeleteBin(string volume, string bin)
        {
            Check();
            Server.RequireBin(volume, bin);
            Server.RequireVolume(volume).Bins.RemoveAll(b => Server.IsInside(b, bin));
            Server.Clips.RemoveAll(c => c.Volume == volume && Server.IsInside(c.Bin, bin));
        }

        public ISimpleEditor CreateEditor(string uri)
        {
            Check();
            return new ClipEditor(uri);
        }

        public void Dispose()
        {
        }

        /// <summary>Operations other than consolidation complete when invoked; the handle reports their result.</summary>
        private int Start(AsyncOp op)
        {
            int handle = Server.NewHandle();
            m_asyncOps[handle] = op;
            return handle;
        }

        /// <summary>Consolidation gathers one track of the clip each time its status is read.</summary>
        public int InvokeConsolidateMedia(string uri)
        {
            Check();
            AsyncOp op = new AsyncOp { Uri = uri };
            Clip clip = Server.FindClip(uri);
            if (clip == null)
                op.Errors.Add("No such asset [" + uri + "]");
            else
                op.Tracks = clip.Tracks.Count;
            return Start(op);
        }

        public int InvokeRenameBin(string binUri, string newName)
        {
            Check();
            AsyncOp op = new AsyncOp { Uri = binUri };
            try
            {
                Server.RenameBin(binUri, newName);
            }
            catch (ArgumentException e)
            {
                op.Errors.Add(e.Message);
            }
            return Start(op);
        }

        public void GetAsyncStatus(int handle, out int percentage, out string currentUri, out int errorCount)
        {
            Check();
            AsyncOp op = m_asyncOps[handle];
            op.Gathered = Math.Min(op.Gathered + 1, op.Tracks);
            percentage = op.Tracks == 0 ? 100 : op.Gathered * 100 / op.Tracks;
            currentUri = op.Uri;
            errorCount = op.Errors.Count;
        }

        /// <summary>Both lists are null when the operation succeeded.</summary>
        public void CloseAsyncOp(int handle, out object errors, out object errorUris)
        {
            Check();
            AsyncOp op = m_asyncOps[handle];
            m_asyncOps.Remove(handle);
            errors = op.Errors.Count == 0 ? null : op.Errors.ToArray();
            errorUris = op.Errors.Count == 0 ? null : op.Errors.Select(e => op.Uri).ToArray();
        }
    }
}
