// Stand-in for the media server's SDK: the transfer queue. Declares only the members that the
// library calls. It carries an item out when it is added: an import reads a file on this machine
// into a clip of the in-memory store in Server.cs, an export writes a clip's track XML to a file.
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
        private const int STATE_COMPLETED = 2, STATE_ERROR = 3, STATE_CANCEL_PENDING = 4;

        /// <summary>A file path from "localhost/&lt;type&gt;File/&lt;path&gt;", on this machine only.</summary>
        private static string FilePath(string location)
        {
            if (!Server.IsThisMachine(location.Substring(0, location.IndexOf('/'))))
                throw new ArgumentException("Not a file on this machine [" + location + "]");
            return Server.After(location, 2);
        }

        public void AddXfrItem(string source, string destination, string kind, out int token)
        {
            XfrItem item = new XfrItem();
            token = Server.NewHandle();
            Server.XfrItems[token] = item;
            try
            {
                if (kind == "Import File")
                {
                    Clip clip = new Clip { MovieSize = (uint)new FileInfo(FilePath(source)).Length };
                    Server.Place(clip, Server.After(destination, 2));
                    Server.Clips.Add(clip);
                }
                else if (kind == "Send to File")
                {
                    string volume, bin, name;
                    Server.Split(Server.After(source, 2), out volume, out bin, out name);
                    Clip clip = Server.FindClip(volume, bin, name);
                    if (clip == null)
                        throw new FileNotFoundException("No such clip [" + source + "]");
                    File.WriteAllText(FilePath(destination), clip.TrackXml());
                }
                else
                    throw new NotSupportedException("Unknown transfer [" + kind + "]");
                item.State = STATE_COMPLETED;
                item.Percentage = 100;
            }
            catch (Exception e)
            {
                item.State = STATE_ERROR;
                item.ErrorCode = e.HResult;
            }
        }

        /// <summary>"state", "percentage" and "errorcode"; an unknown token throws.</summary>
        public void GetXfrItemProperty(int token, string name, out object value)
        {
            XfrItem item = Server.XfrItems[token];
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
