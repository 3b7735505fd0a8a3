/*
 * Drives a media server through its editor, transfer-queue and channel-controller interfaces to
 * edit clip tracks, queue file transfers and load, eject or reset playback channels. Track methods
 * open an editor on a clip URI, read its XML, parse it with ReadCSTrackInfor, then add, delete or
 * exclude tracks by type and number, and close every editor they opened in a finally block. Export
 * and import build a source and a destination URI and queue them on m_xfrQueue, which returns a
 * token that CheckTransferStatus and GetTranferPercentage poll. Channel methods get the
 * player-recorder for a channel index from ControllerPool and log tick counts around each server
 * call for timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GrassValley.Mseries.Control;
using GrassValley.Mseries.Editor;
using GrassValley.Mseries.ConfigMgr;
using GrassValley.Mseries.ChanStatus;
using System.Xml.XPath;
using System.IO;
using GrassValley.Mseries.TransferQueue;
using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.MediaMgr;
using GrassValley.Mseries.Status;
using MediaServerChannelControllerGlobals;


namespace MediaServerChannelController
{
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        /// <summary>
        /// Audio tracks of strClipToAdd are added into strClip. The editor on strClip receives the
        /// tracks; the editor on strClipToAdd only supplies the track list. Returns true without
        /// changing anything when strClipToAdd has no tracks.
        /// </summary>
        public bool AddAudioTrack(string strClip, string strClipToAdd, int nMarkIn, int nMarkOut, int nOffset)
        {
            // Both editors start as null so the finally block can tell which ones were opened and
            // close only those, even when an early return or an exception happens between the two
            // CreateEditor calls.
            ISimpleEditor clipEditor = null;
            ISimpleEditor clipToAddEditor = null;
            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                string strClipToAddURI = GetURI(strClipToAdd);
                string strClipURI = GetURI(strClip);

                clipEditor = media.CreateEditor(strClipURI);
                clipToAddEditor = media.CreateEditor(strClipToAddURI);

                // Both editors are created before either is checked, so when the destination
                // editor is null but the source editor was created, the finally block still closes
                // the source editor.
                if (clipEditor == null)
                {
                    return false;
                }
                if (clipToAddEditor == null)
                {
                    return false;
                }

                ITrackEditor trackEditor = (ITrackEditor)clipEditor;

                if (trackEditor == null)
                    return false;

                string strXmlToAdd;
                // The source clip's full XML is read only to list its tracks; the tracks
                // themselves are taken from the source clip by URI and track id in AddTrack below.
                clipToAddEditor.GetXml("", out strXmlToAdd);

                List<CSTrackInfo> TrackInfoList = ReadCSTrackInfor(strXmlToAdd);
                if (TrackInfoList.Count > 0)
                {
                    // The starting values are overwritten by the two out calls; the destination's
                    // own mark range is needed later for the first ReplaceTrack call.
                    int markinDst = Int32.MinValue;
                    int markoutDst = Int32.MaxValue;
                    GetIntClipMarkIn(strClip, out markinDst);
                    GetIntClipMarkOut(strClip, out markoutDst);
                    foreach (CSTrackInfo TrackInfo in TrackInfoList)
                    {
                        // Only tracks typed PdrAudioTrack or AudioTrack, compared
                        // case-insensitively, are copied; video, timecode and other tracks in the
                        // source are skipped.
                        if ((String.Compare(TrackInfo.TrackType, "PdrAudioTrack", true) == 0) || (String.Compare(TrackInfo.TrackType, "AudioTrack", true) == 0))
                        {
                            System.Console.WriteLine("Track type: {0}  number: {1}  ID: {2}",
                                TrackInfo.TrackType,
                                TrackInfo.TrackNumber,
                                TrackInfo.TrackId);

                            int trackIndex;
                            string newTrackId;

                            // Each matching source track is added over the caller's mark range and
                            // offset; the returned index and new id are only printed, not kept.
                            trackEditor.AddTrack(GetURI(strClipToAdd), TrackInfo.TrackId, nMarkIn, nMarkOut, nOffset, out trackIndex, out newTrackId);

                            System.Console.WriteLine("Added track index: {0}  ID: {1}",
                                trackIndex,
                                newTrackId);
                            System.Console.WriteLine();
                        }
                    }
                    // The same exclusion XML is applied twice: first with an empty source over the
                    // destination's own mark range at offset 0, then with the source clip over the
                    // caller's range and offset. These calls run once after the loop whenever the
                    // source lists any track, even if none of them was audio.
                    string trackToExcludeXml = "<Movie><Track TrackType=\"PdrAudioTrack\" /></Movie>";
                    trackEditor.ReplaceTrack("", markinDst, markoutDst, 0, trackToExcludeXml);
                    trackEditor.ReplaceTrack(GetURI(strClipToAdd), nMarkIn, nMarkOut, nOffset, trackToExcludeXml);
                }

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}]AddAudioTrack [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strClipToAdd, e.ToString());
                return false;
            }
            finally
            {
                if (clipEditor != null) CloseSimpleEditor(clipEditor);
                if (clipToAddEditor != null) CloseSimpleEditor(clipToAddEditor);
            }
        }

        /// <summary>
        /// Deletes every track typed PdrAudioTrack or AudioTrack from strClip, leaving other track
        /// types alone; returns true when nothing matches and false on a missing media manager, a
        /// missing editor or any exception.
        /// </summary>
        public bool RemoveAllAudioTracks(string strClip)
        {
            ISimpleEditor editor = null;
            try
            {
                // strClip is replaced by its URI here, so the error log below shows the URI rather
                // than the name the caller passed.
                strClip = GetURI(strClip);

                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                editor = media.CreateEditor(strClip);

                if (editor == null)
                {
                    return false;
                }

                ITrackEditor trackEditor = (ITrackEditor)editor;

                if (trackEditor == null)
                    return false;

                string strxml;
                editor.GetXml("", out strxml);

                // The track list is a snapshot parsed before any deletion, so deleting tracks
                // inside the loop does not change the collection being iterated.
                List<CSTrackInfo> TrackInfoList = ReadCSTrackInfor(strxml);
                if (TrackInfoList.Count > 0)
                {
                    foreach (CSTrackInfo TrackInfo in TrackInfoList)
                    {
                        if ((String.Compare(TrackInfo.TrackType, "PdrAudioTrack", true) == 0) || (String.Compare(TrackInfo.TrackType, "AudioTrack", true) == 0))
                        {
                            System.Console.WriteLine("Track type: {0}  number: {1}  ID: {2}",
                                TrackInfo.TrackType,
                                TrackInfo.TrackNumber,
                                TrackInfo.TrackId);

                            System.Console.WriteLine("Delete track {0}", TrackInfo.TrackId);
                            trackEditor.DeleteTrack(TrackInfo.TrackId);

                            System.Console.WriteLine();
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] RemoveAllAudioTracks [{1}] -> Exception [{2}]", m_strServerName, strClip, e.ToString());
                return false;
            }
            finally
            {
                if (editor != null) CloseSimpleEditor(editor);
            }
        }

        /// <summary>
        /// Queues a transfer from the clip at summitName/summitClipPath to the file at shareClipUNC
        /// under the transfer type "Send to File"; token receives the queue's id for polling with
        /// CheckTransferStatus.
        /// </summary>
        public bool ExportClip(string summitName, string summitClipPath, string shareClipUNC, out Int32 token)
        {
            try
            {
                // token is set before the queue check so a false return leaves it at 0.
                token = 0;
                if (m_xfrQueue == null)
                    return false;

                string srcURI = GetSummitUML(summitName, summitClipPath);
                string dstURI = GetPCUMLForTransfer(shareClipUNC);
                m_xfrQueue.AddXfrItem(srcURI, dstURI, "Send to File", out token);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] ExportClip [{1}] -> Exception [{2}]", m_strServerName, summitClipPath, e.ToString());
                // Unlike the track methods, transfer errors are logged and then rethrown instead
                // of turned into a false return.
                throw e;
            }
        }

        /// <summary>
        /// Mirror of ExportClip with source and destination swapped: the file at shareClipUNC is
        /// the source and the clip path is the destination, queued under "Import File".
        /// </summary>
        public bool ImportClip(string summitName, string summitClipPath, string shareClipUNC, out Int32 token)
        {
            try
            {
                token = 0;

                if (m_xfrQueue == null)
                    return false;

                string srcURI = GetPCUMLForTransfer(shareClipUNC);
                string dstURI = GetSummitUML(summitName, summitClipPath);
                m_xfrQueue.AddXfrItem(srcURI, dstURI, "Import File", out token);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] ImportClip [{1}] -> Exception [{2}]", m_strServerName, summitClipPath, e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// Joins the parts with a fixed "/explodedFile/" segment; for example "srv" and "clips/a"
        /// give "srv/explodedFile/clips/a".
        /// </summary>
        private string GetSummitUML(string summitName, string summitClipPath)
        {
            try
            {
                return summitName + "/explodedFile/" + summitClipPath;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetSummitUML -> Exception [{1}]", m_strServerName, e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Builds the queue URI for a file share path: the text after the last backslash selects
        /// the file type, and the whole path is appended after it.
        /// </summary>
        private string GetPCUMLForTransfer(string shareClipUNC)
        {
            try
            {
                // LastIndexOf returns -1 when there is no backslash, so the +1 makes Remove(0, 0)
                // keep the whole string. Example: "\\share\clips\a.mxf" gives "a.mxf", then
                // "mxfFile", and the result is "localhost/mxfFile/\\share\clips\a.mxf".
                string clipnameExt = shareClipUNC.Remove(0, shareClipUNC.LastIndexOf('\\') + 1);

                string fileType = GetExportTypeStr(clipnameExt);

                return "localhost/" + fileType + "/" + shareClipUNC;

            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetPCUMLForTransfer -> Exception [{1}]", m_strServerName, e.ToString());
                return "";
            }
        }
        /// <summary>
        /// Maps the last dot-separated part of a file name, compared case-insensitively, to a
        /// file-type segment; for example "a.b.Mov" gives "movFile". A name with no dot, or an
        /// extension outside the six listed, gives an empty string.
        /// </summary>
        private string GetExportTypeStr(string clipnameExt)
        {
            try
            {
                if (clipnameExt.Contains("."))
                {
                    string[] splitstr = clipnameExt.Split('.');
                    string ext = splitstr[(splitstr.Length - 1)];

                    switch (ext.ToUpper())
                    {
                        case "GXF":
                            return "gxfFile";
                        case "MXF":
                            return "mxfFile";
                        case "AVI":
                            return "aviFile";
                        case "MOV":
                            return "movFile";
                        case "WAV":
                            return "wavFile";
                        case "MPG":
                            return "mpgFile";
                    }
                }
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetExportTypeStr -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return "";
        }
        
        /// <summary>
        /// Translates the queue's numeric state for token into an XfrOpState and fills percentage
        /// or errorCode. Returns true only for a pending, transferring or done item whose
        /// percentage is readable; error, aborted and unknown states return false with errorCode
        /// set; any exception is logged and rethrown.
        /// </summary>
        public bool CheckTransferStatus(Int32 token, out float percentage, out XfrOpState xfrState, out int errorCode)
        {
            // Defaults make a null state property fall through to a false return with XFER_ERROR,
            // 0 percent and error code 0.
            xfrState = XfrOpState.XFER_ERROR;
            percentage = 0.0f;
            errorCode = 0;

            try
            {
                // The lock on this controller serializes concurrent status checks on the same
                // instance while they read several properties of one item in turn.
                lock (this)
                {
                    if (m_xfrQueue == null)
                        throw new Exception("No Clip Store Comm");

                    Object outValue;
                    m_xfrQueue.GetXfrItemProperty(token, "state", out outValue);
                    if (outValue != null)
                    {
                        // The state property must be integer text; anything else makes Int32.Parse
                        // throw, which is logged and rethrown.
                        int status = Int32.Parse(outValue.ToString());
                        switch (status)
                        {
                            case TRANSFER_STATUS_PENDING:
                                xfrState = XfrOpState.XFER_QUEUED;
                                break;
                            case TRANSFER_STATUS_TRANSFERING:
                                xfrState = XfrOpState.XFER_ACTIVE;
                                break;
                            case TRANSFER_STATUS_DONE:
                                xfrState = XfrOpState.XFER_COMPLETED;
                                break;
                            case TRANSFER_STATUS_ERROR:
                                xfrState = XfrOpState.XFER_ERROR;
                                break;
                            case TRANSFER_STATUS_ABORTED:
                                // An aborted item is reported as XFER_CANCEL_PENDING, and the
                                // check below also treats it as a failure that reads the error
                                // code.
                                xfrState = XfrOpState.XFER_CANCEL_PENDING;
                                break;
                            default:
                                xfrState = XfrOpState.XFER_ERROR;
                                break;
                        }
                        if ((status != TRANSFER_STATUS_PENDING) &&
                            (status != TRANSFER_STATUS_TRANSFERING) &&
                            (status != TRANSFER_STATUS_DONE))
                        {
                            // Error code is read only for states outside pending, transferring and
                            // done; Convert.ToInt32 turns a null property into 0.
                            m_xfrQueue.GetXfrItemProperty(token, "errorcode", out outValue);
                            errorCode = System.Convert.ToInt32(outValue);
                            return false;
                        }
                        m_xfrQueue.GetXfrItemProperty(token, "percentage", out outValue);
                        if (outValue != null)
                        {
                            // The percentage text is parsed as an integer and widened to float, so
                            // "42" becomes 42.0 while text such as "42.5" throws. A null
                            // percentage leaves 0 and falls through to the final false return,
                            // with the state still set.
                            percentage = int.Parse(outValue.ToString());
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message == "No Clip Store Comm")
                {
                    Log(LogType.LOG_DEBUG, "[{0}] CheckTransferStatus -> Exception [{1}]", m_strServerName, e.ToString());
                }
                else
                {
                    Log(LogType.LOG_ERROR, "[{0}] CheckTransferStatus -> Exception [{1}]", m_strServerName, e.ToString());
                }
                throw e;
            }
            return false;
        }

        /// <summary>
        /// Returns the raw "percentage" property of the queued item as text; a null property
        /// becomes an empty string through Convert.ToString.
        /// </summary>
        public string GetTranferPercentage(Int32 token)
        {
            Object outValue;
            m_xfrQueue.GetXfrItemProperty(token, "percentage", out outValue);
            return Convert.ToString(outValue);
        }

        /// <summary>
        /// Case-insensitive test that treats every track type except the four listed ones as video;
        /// for example "PdrVideoTrack" or any unknown text gives true, while "pdraudiotrack" gives
        /// false.
        /// </summary>
        private static bool IsPdrVideoTrack(string trackType)
        {
            if ((String.Compare(trackType, "PdrTrackInvalid", true) == 0) ||
                (String.Compare(trackType, "PdrAudioTrack", true) == 0) ||
                (String.Compare(trackType, "PdrTimeCodeTrack", true) == 0) ||
                (String.Compare(trackType, "PdrAncillaryDataTrack", true) == 0))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Copies video track number 1 of strClipToAdd into strClip, choosing how many times by the
        /// destination's current video-track count, and then applies an exclusion for video track 1
        /// to both clips.
        /// </summary>
        public bool AddKeyTrack(string strClip, string strClipToAdd, int nMarkIn, int nMarkOut, int nOffset)
        {
            ISimpleEditor clipEditor = null;
            ISimpleEditor clipToAddEditor = null;
            try
            {
                int numSrcVTracks = 0;
                // A source with no video tracks, or one whose count cannot be read because
                // GetNumOfVideoTracks leaves 0 on failure, returns true before any editor is
                // opened.
                GetNumOfVideoTracks(strClipToAdd, out numSrcVTracks);
                if (numSrcVTracks == 0)
                    return true;

                int numDestVTracks = 0;
                // A failed read of the destination count also leaves 0, which selects the path
                // that adds the track twice.
                GetNumOfVideoTracks(strClip, out numDestVTracks);

                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;
                string strClipURI = GetURI(strClip);

                clipEditor = media.CreateEditor(strClipURI);
                if (clipEditor == null)
                {
                    return false;
                }
                ITrackEditor trackEditor = (ITrackEditor)clipEditor;
                if (trackEditor == null)
                    return false;

                int markinDst = Int32.MinValue;
                int markoutDst = Int32.MaxValue;
                GetIntClipMarkIn(strClip, out markinDst);
                GetIntClipMarkOut(strClip, out markoutDst);

                // With more than one video track in the destination no track is added, and only
                // the exclusion block below runs.
                if (numDestVTracks <= 1)
                {
                    string strClipToAddURI = GetURI(strClipToAdd);
                    clipToAddEditor = media.CreateEditor(strClipToAddURI);
                    if (clipToAddEditor == null)
                    {
                        return false;
                    }

                    string strXmlToAdd;
                    clipToAddEditor.GetXml("", out strXmlToAdd);

                    List<CSTrackInfo> TrackInfoListSrc = ReadCSTrackInfor(strXmlToAdd);
                    if (TrackInfoListSrc.Count > 0)
                    {
                        foreach (CSTrackInfo TrackInfo in TrackInfoListSrc)
                        {
                            // Only the source's video track numbered 1 is taken; IsVideoTrack and
                            // TrackNumber come from the parsed track info.
                            if (TrackInfo.IsVideoTrack && (TrackInfo.TrackNumber == 1))
                            {
                                System.Console.WriteLine("Track type: {0}  number: {1}  ID: {2}",
                                    TrackInfo.TrackType,
                                    TrackInfo.TrackNumber,
                                    TrackInfo.TrackId);

                                int trackIndex;
                                string newTrackId;
                                // Worked case: with 0 destination video tracks the source track is
                                // added here, an exclusion for video track number 0 is applied
                                // over the destination's marks, and the track is added again
                                // below, giving two AddTrack calls; with 1 destination video track
                                // only the call below runs.
                                if (numDestVTracks == 0)
                                {
                                    trackEditor.AddTrack(GetURI(strClipToAdd), TrackInfo.TrackId, nMarkIn, nMarkOut, nOffset, out trackIndex, out newTrackId);
                                    string trackToExcludeXml = "<Movie><Track TrackType=\"PdrVideoTrack\" TrackNumber=\"0\"/></Movie>";
                                    trackEditor.ReplaceTrack("", markinDst, markoutDst, 0, trackToExcludeXml);

                                    System.Console.WriteLine("Added track index: {0}  ID: {1}",
                                        trackIndex,
                                        newTrackId);
                                }

                                trackEditor.AddTrack(GetURI(strClipToAdd), TrackInfo.TrackId, nMarkIn, nMarkOut, nOffset, out trackIndex, out newTrackId);
                                System.Console.WriteLine("Added track index: {0}  ID: {1}",
                                    trackIndex,
                                    newTrackId);
                                System.Console.WriteLine();

                            }
                        }
                    }
                }
                {
                    //just exclude video tracks that aren't first video track
                    string trackToExcludeByTypeAndNumberXml =
                            string.Format("<Movie><Track TrackType=\"PdrVideoTrack\" TrackNumber=\"{0}\" SourceNumber=\"0\"/></Movie>", 1);

                    // This block is not tied to the if above and runs whenever the editor was
                    // opened, applying the same exclusion first with an empty source over the
                    // destination's marks and then with the source clip over the caller's range
                    // and offset.
                    trackEditor.ReplaceTrack("", markinDst, markoutDst, 0, trackToExcludeByTypeAndNumberXml);
                    trackEditor.ReplaceTrack(GetURI(strClipToAdd), nMarkIn, nMarkOut, nOffset, trackToExcludeByTypeAndNumberXml);
                }
                return true;

            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] AddKeyTrack [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strClipToAdd, e.ToString());
                return false;
            }
            finally
            {
                if (clipEditor != null) CloseSimpleEditor(clipEditor);
                if (clipToAddEditor != null) CloseSimpleEditor(clipToAddEditor);
            }
        }

        /// <summary>
        /// Deletes every video track numbered 2 from strClip and leaves all other tracks; returns
        /// true also when no track matches.
        /// </summary>
        public bool RemoveKeyTrack(string strClip)
        {
            ISimpleEditor editor = null;
            try
            {
                strClip = GetURI(strClip);

                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                editor = media.CreateEditor(strClip);

                if (editor == null)
                {
                    return false;
                }

                ITrackEditor trackEditor = (ITrackEditor)editor;

                if (trackEditor == null)
                    return false;

                string strxml;
                editor.GetXml("", out strxml);

                List<CSTrackInfo> TrackInfoList = ReadCSTrackInfor(strxml);
                if (TrackInfoList.Count > 0)
                {
                    foreach (CSTrackInfo TrackInfo in TrackInfoList)
                    {
                        if (TrackInfo.IsVideoTrack && TrackInfo.TrackNumber == 2)
                        {
                            System.Console.WriteLine("Track type: {0}  number: {1}  ID: {2}",
                                TrackInfo.TrackType,
                                TrackInfo.TrackNumber,
                                TrackInfo.TrackId);

                            System.Console.WriteLine("Delete track {0}", TrackInfo.TrackId);
                            trackEditor.DeleteTrack(TrackInfo.TrackId);

                            System.Console.WriteLine();
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] RemoveKeyTrack [{1}] -> Exception [{2}]", m_strServerName, strClip, e.ToString());
                return false;
            }
            finally
            {
                if (editor != null) CloseSimpleEditor(editor);
            }
        }

        /// <summary>
        /// Reads the "numV" property of strClip into numV; numV stays 0 and the result is false
        /// when the clip does not exist, the media manager is missing, the property is null, or the
        /// value is not a boxed int.
        /// </summary>
        public bool GetNumOfVideoTracks(string strClip, out int numV)
        {
            numV = 0;
            // The existence check sits outside the try, so an exception from IsClipExist reaches
            // the caller instead of being logged here.
            if (!IsClipExist(strClip))
                return false;

            try
            {
                //Get numOfVideoTrack
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;
                Log(LogType.LOG_IMPORTANT, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, "numV", Environment.TickCount);
                object value = media.GetProperty(GetURI(strClip), "numV");
                Log(LogType.LOG_IMPORTANT, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, "numV", Environment.TickCount);
                if (value == null)
                    return false;

                // The unboxing cast requires the property to be exactly an int; another boxed type
                // throws InvalidCastException, which is caught and turned into false.
                numV = (int)value;

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetNumOfVideoTracks [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, numV, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the "movieSize" property converted to Int32; a null property raises an
        /// exception, and every exception is logged and rethrown.
        /// </summary>
        public Int32 GetClipSize(string strClip)
        {
            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                string propname = "movieSize";
                object value = media.GetProperty(GetURI(strClip), propname);
                if (value != null)
                {
                    // Convert.ToInt32 throws OverflowException for sizes above Int32.MaxValue,
                    // which the catch block logs and rethrows.
                    return System.Convert.ToInt32(value);
                }
                else
                    throw new Exception("Error in getting " + strClip + " size");
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetClipSize -> Exception [{1}]", m_strServerName, e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// Loads strClip on the channel and cues it to its start; the order matters because Eject
        /// first waits until any clip already on the channel is unloaded.
        /// </summary>
        public bool Load(Int32 chanIndex, string strClip)
        {
            try
            {
                if (!IsClipExist(strClip))
                    return false;

                // Eject returns true without doing anything when no clip is loaded, so this step
                // only blocks a load when an actual eject or its waits fail.
                if (!Eject(chanIndex))
                    return false;


                ISimplePlayerRecorder simplePlayerRec = ControllerPool.Instance.GetController(chanIndex);

                if (simplePlayerRec == null)
                {
                    return false;
                }
                Log(LogType.LOG_IMPORTANT, "[{0}] Pre Load [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                simplePlayerRec.Load(GetURI(strClip));
                Log(LogType.LOG_IMPORTANT, "[{0}] Post Load [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                Log(LogType.LOG_IMPORTANT, "[{0}] Pre CueStart \t{1}", m_strServerName, Environment.TickCount);
                // CueStart runs right after Load on the same controller; an exception in either
                // step is caught, logged and reported as false.
                simplePlayerRec.CueStart();
                Log(LogType.LOG_IMPORTANT, "[{0}] Post CueStart \t{1}", m_strServerName, Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] Load [{1}][{2}] -> Exception [{3}]", m_strServerName, chanIndex, strClip, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Ejects only when the channel reports a loaded clip name; it then waits for the unload
        /// and for the "Eject" status, returning false when either wait fails.
        /// </summary>
        public bool Eject(Int32 chanIndex)
        {
            try
            {
                if (GetCurrentLoadedClipName(chanIndex) != string.Empty)
                {
                    ISimplePlayerRecorder simplePlayerRec = ControllerPool.Instance.GetController(chanIndex);

                    if (simplePlayerRec == null)
                    {
                        return false;
                    }
                    Log(LogType.LOG_IMPORTANT, "[{0}] Pre Eject \t{1}", m_strServerName, Environment.TickCount);
                    simplePlayerRec.Eject();
                    Log(LogType.LOG_IMPORTANT, "[{0}] Post Eject \t{1}", m_strServerName, Environment.TickCount);
                    if (!WaitForClipUnloaded(chanIndex))
                        return false;

                    if (!WaitForStatus(chanIndex, "Eject"))
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] Eject [{1}] -> Exception [{2}]", m_strServerName, chanIndex, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same eject sequence as Eject, but the controller is fetched first, so a missing
        /// controller returns false even when nothing is loaded, and a successful eject is followed
        /// by a 500 ms pause.
        /// </summary>
        public bool EjectBefChangeChannelMode(Int32 chanIndex)
        {
            try
            {
                ISimplePlayerRecorder simplePlayerRec = ControllerPool.Instance.GetController(chanIndex);

                if (simplePlayerRec == null)
                {
                    return false;
                }

                if (GetCurrentLoadedClipName(chanIndex) != string.Empty)
                {
                    Log(LogType.LOG_IMPORTANT, "[{0}] Pre Eject \t{1}", m_strServerName, Environment.TickCount);
                    simplePlayerRec.Eject();
                    Log(LogType.LOG_IMPORTANT, "[{0}] Post Eject \t{1}", m_strServerName, Environment.TickCount);
                    if (!WaitForClipUnloaded(chanIndex))
                        return false;

                    if (!WaitForStatus(chanIndex, "Eject"))
                        return false;

                    // The pause runs only after an eject whose unload and status waits both
                    // succeeded; with nothing loaded the method returns at once.
                    Thread.Sleep(500);
                }

                return true;
            }
            catch (Exception e)
            {
                // Errors here are logged under the Eject label.
                Log(LogType.LOG_ERROR, "[{0}] Eject [{1}] -> Exception [{2}]", m_strServerName, chanIndex, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Deletes every video track numbered 1 from strClip; unlike the other removal methods this
        /// one has no null check after the ITrackEditor cast.
        /// </summary>
        public bool RemoveVideoTrack(string strClip)
        {
            ISimpleEditor editor = null;
            try
            {
                strClip = GetURI(strClip);

                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                editor = media.CreateEditor(strClip);

                if (editor == null)
                {
                    return false;
                }
                ITrackEditor trackEditor = (ITrackEditor)editor;

                string strxml;
                editor.GetXml("", out strxml);
                List<CSTrackInfo> TrackInfoList = ReadCSTrackInfor(strxml);
                if (TrackInfoList.Count > 0)
                {
                    foreach (CSTrackInfo TrackInfo in TrackInfoList)
                    {
                        if (TrackInfo.IsVideoTrack && TrackInfo.TrackNumber == 1)
                        {
                            System.Console.WriteLine("Track type: {0}  number: {1}  ID: {2}",
                                TrackInfo.TrackType,
                                TrackInfo.TrackNumber,
                                TrackInfo.TrackId);

                            System.Console.WriteLine("Delete track {0}", TrackInfo.TrackId);
                            trackEditor.DeleteTrack(TrackInfo.TrackId);

                            System.Console.WriteLine();
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] RemoveVideoTrack [{1}] -> Exception [{2}]", m_strServerName, strClip, e.ToString());
                return false;
            }
            finally
            {
                if (editor != null) CloseSimpleEditor(editor);
            }
        }

        /// <summary>
        /// Copies strClip to newStrClip, first deleting any asset already at the destination, so an
        /// existing newStrClip is always overwritten.
        /// </summary>
        public bool CopyClip(string strClip, string newStrClip)
        {
            // The source existence check sits outside the try, so a missing source returns false
            // without a log entry.
            if (!IsClipExist(strClip))
                return false;

            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                // The delete runs before the copy; if CopyAsset then throws, the old destination
                // asset is already gone and the method returns false.
                if (media.AssetExists(GetURI(newStrClip)))
                {
                    Log(LogType.LOG_IMPORTANT, "[{0}] Pre DeleteAsset [{1}]\t{2}", m_strServerName, newStrClip, Environment.TickCount);
                    media.DeleteAsset(GetURI(newStrClip));
                    Log(LogType.LOG_IMPORTANT, "[{0}] Post DeleteAsset [{1}]\t{2}", m_strServerName, newStrClip, Environment.TickCount);
                }

                Log(LogType.LOG_IMPORTANT, "[{0}] Pre CopyAsset [{1}][{2}]\t{3}", m_strServerName, strClip, newStrClip, Environment.TickCount);
                media.CopyAsset(GetURI(strClip), GetURI(newStrClip));
                Log(LogType.LOG_IMPORTANT, "[{0}] Post CopyAsset [{1}][{2}]\t{3}", m_strServerName, strClip, newStrClip, Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] CopyClip [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, newStrClip, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Puts the channel back to its default definition only when IsChannelDefault says it is
        /// not; a channel already at default returns true without touching the controller.
        /// </summary>
        public bool SetChannelToDefault(Int32 chanIndex)
        {
            try
            {
                if (!IsChannelDefault(chanIndex))
                {
                    ISimplePlayerRecorder simplePlayerRec = ControllerPool.Instance.GetController(chanIndex);

                    if (simplePlayerRec == null)
                    {
                        return false;
                    }

                    // The loaded clip is ejected before the channel property changes; if the eject
                    // fails the property is left as it was and false is returned.
                    if (!Eject(chanIndex))
                        return false;

                    Log(LogType.LOG_IMPORTANT, "[{0}] Pre SetChannelProperty [{1}][{2}]\t{3}", m_strServerName, "channelDef", "Default", Environment.TickCount);
                    simplePlayerRec.SetChannelProperty("channelDef", "Default");
                    Log(LogType.LOG_IMPORTANT, "[{0}] Post SetChannelProperty [{1}][{2}]\t{3}", m_strServerName, "channelDef", "Default", Environment.TickCount);
                }
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] SetChannelToDefault [{1}] -> Exception [{2}]", m_strServerName, chanIndex, e.ToString());
                return false;
            }
        }

    }

}
