// Stand-in for the media server's SDK: the transfer queue. Declares only the members that the
// library calls. An added item stays queued until its status is first read, and is carried out
// then: an import reads a file on this machine into a clip of the in-memory store in Server.cs, an
// export writes a clip's track XML to a file. An aborted item is never carried out.
using System;
using System.IO;
using GrassValley.Mseries.TransferQueue;

namespace GrassValley.Mseries.TransferQueue
{
    public enum XfrOpState { XFER_QUEUED, XFER_ACTIVE, XFER_COMPLETED, XFER_ERROR, XFER_CANCEL_PENDING }

    public interface IXfrQueue
    {
        void AddXfrItem(string source, string destination, string kind, out int token);
        void GetXfrItemProperty(int token, string name, out object value);
        void RemoveXfrItem(int token);
        void AbortXfrItem(int token);
        void Dispose();
    }
}

namespace MediaServerStandIn
{
    internal class TransferQueue : IXfrQueue
    {
        private const int STATE_QUEUED = 0, STATE_COMPLETED = 2, STATE_ERROR = 3, STATE_CANCEL_PENDING = 4;

        /// <summary>A file path from "localhost/&lt;type&gt;File/&lt;path&gt;", on this machine only.</summary>
        private static string FilePath(string location)
        {
            if (!Server.IsThisMachine(location.Substring(0, location.IndexOf('/'))))
                throw new ArgumentException("Not a file on this machine [" + location + "]");
            return Server.After(location, 2);
        }

        public void AddXfrItem(string source, string destination, string kind, out int token)
        {
            token = Server.NewHandle();
            Server.XfrItems[token] = new XfrItem { Source = source, Destination = destination, Kind = kind };
        }

        /// <summary>Carries a queued item out: completed with 100 %, or error with the exception's HResult.</summary>
        private static void Run(XfrItem item)
        {
            string source = item.Source, destination = item.Destination;
            try
            {
                if (item.Kind == "Import File")
                {
                    Clip clip = new Clip { MovieSize = (uint)new FileInfo(FilePath(source)).Length };
                    Server.Place(clip, Server.After(destination, 2));
                    Server.Clips.Add(clip);
                }
                else if (item.Kind == "Send to File")
                {
                    string volume, bin, name;
                    Server.Split(Server.After(source, 2), out volume, out bin, out name);
                    Clip clip = Server.FindClip(volume, bin, name);
                    if (clip == null)
                        throw new FileNotFoundException("No such clip [" + source + "]");
                    File.WriteAllText(FilePath(destination), clip.TrackXml());
                }
                else
                    throw new NotSupportedException("Unknown transfer [" + item.Kind + "]");
                item.State = STATE_COMPLETED;
                item.Percentage = 100;
            }
            catch (Exception e)
            {
                item.State = STATE_ERROR;
                item.ErrorCode = e.HResult;
            }
        }

        /// <summary>"state", "percentage" and "errorcode"; an unknown token throws. A queued item runs first.</summary>
        public void GetXfrItemProperty(int token, string name, out object value)
        {
            XfrItem item = Server.XfrItems[token];
            if (item.State == STATE_QUEUED)
                Run(item);
            value = name == "state" ? item.State : name == "percentage" ? item.Percentage : name == "errorcode" ? (object)item.ErrorCode : null;
        }

        public void RemoveXfrItem(int token)
        {
            if (!Server.XfrItems.Remove(token))
                throw new ArgumentException("Unknown transfer token [" + token + "]");
        }

        /// <summary>Cancels an item still queued or active; one that has ended is refused.</summary>
        public void AbortXfrItem(int token)
        {
            XfrItem item = Server.XfrItems[token];
            if (item.State >= STATE_COMPLETED)
                throw new InvalidOperationException("Transfer " + token + " has already ended");
            item.State = STATE_CANCEL_PENDING;
        }

        public void Dispose()
        {
        }
    }
}
