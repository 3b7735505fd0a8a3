/*
 * Adds clip editing, subclip and join-clip creation, bin renaming, timecode striping and track
 * inspection to the partial channel controller, plus two suspension checks and two
 * software-version properties. Most methods follow one pattern: get the media manager, check that
 * the clip or bin exists, open an editor on a clip URI where one is needed, and make the server
 * call between a "Pre" and a "Post" debug log. Any editor that was opened is closed in a finally
 * block. Failures come back as false or an empty string, and some methods also return the caught
 * exception through an out parameter. Track XML is parsed in one of two layouts, chosen by the
 * server software version, and AddKeyTrack uses the result to find the added clip's first video
 * track.
 */
using System;
using System.Collections.Generic;

using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.Control;

using MediaServerChannelControllerGlobals;

using GrassValley.Mseries.Editor;
using IMediaMgr = GrassValley.Mseries.MediaMgr.IMediaMgr;
using IMediaMgr3 = GrassValley.Mseries.MediaMgr.IMediaMgr3;

using System.Xml;

namespace MediaServerChannelController
{
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        #region Override Functions

        /// <summary>
        /// Adds the first video track of strClipToAdd to strClip and then calls ReplaceTrack twice.
        /// How many AddTrack calls are made depends on how many video tracks strClip already has.
        /// Any exception is logged and returned as false. The two editors are opened in order,
        /// target first, and the finally block closes them.
        /// </summary>
        public bool AddKeyTrack(string strClip, string strClipToAdd, TC tcMarkIn, int nMarkOut, TC tcOffset)
        {
            ISimpleEditor ed = null, edToAdd = null;

            try
            {
                // If the added clip has no video tracks, nothing is edited and the method still
                // returns true. For example, an audio-only source gives numSrcVTracks = 0 and goes
                // straight to the return.
                int numSrcVTracks = 0;
                GetNumOfVideoTracks(strClipToAdd, out numSrcVTracks);
                if (numSrcVTracks != 0)
                {
                    int numDestVTracks = 0;
                    GetNumOfVideoTracks(strClip, out numDestVTracks);

                    IMediaMgr media = GetMediaMgrInterface();
                    if (media == null)
                    {
                        return false;
                    }

                    ed = media.CreateEditor(GetURI(strClip));
                    if (ed == null)
                    {
                        return false;
                    }
                    ITrackEditor ted = (ITrackEditor)ed;

                    if (ted == null)
                    {
                        return false;
                    }

                    // The target's mark-in and mark-out are read before any edit, so both
                    // ReplaceTrack calls below use the clip's original range and not a range
                    // changed by AddTrack.
                    TC tcMarkIn_Before, tcMarkOut_Before;
                    GetTCMarkInTime(strClip, out tcMarkIn_Before);
                    GetTCMarkOutTime(strClip, out tcMarkOut_Before);

                    // Tracks are added only when the target has zero or one video tracks. With two
                    // or more, the code skips to the ReplaceTrack pair, and edToAdd stays null.
                    if (numDestVTracks <= 1)
                    {
                        edToAdd = media.CreateEditor(GetURI(strClipToAdd));
                        if (edToAdd == null)
                        {
                            return false;
                        }

                        string xml;
                        edToAdd.GetXml("", out xml);

                        // The parser is chosen by IsVersionEight, so the same source XML is read
                        // in the Asset/Track layout or the namespaced Movie/Track layout depending
                        // on the server version.
                        List<CSTrackInfo> lstTrackInfor = ReadCSTrackInfor(xml);
                        if (lstTrackInfor.Count > 0)
                        {
                            foreach (CSTrackInfo cSTrackInfo in lstTrackInfor)
                            {
                                // Only a source track that is flagged as video and has TrackNumber
                                // 1 is added. In the version-eight layout that means its media
                                // file name ends in '0'. Below version eight it is the parsed
                                // TrackNumber attribute.
                                if (cSTrackInfo.IsVideoTrack && cSTrackInfo.TrackNumber == 1)
                                {
                                    int trackOrderNumber;
                                    string trackID;
                                    Console.WriteLine("Track type: {0}  number: {1}  ID: {2}",
                                        cSTrackInfo.TrackType, cSTrackInfo.TrackNumber, cSTrackInfo.TrackId);
                                    // A target with no video track gets AddTrack, then a
                                    // ReplaceTrack with TrackNumber 0 over its saved range, and
                                    // then the AddTrack below as well. So a zero-track target gets
                                    // two AddTrack calls and a one-track target gets one.
                                    if (numDestVTracks == 0)
                                    {
                                        ted.AddTrack(GetURI(strClipToAdd), cSTrackInfo.TrackId, tcMarkIn.ToString(), nMarkOut, tcOffset.ToString(), out trackOrderNumber, out trackID);

                                        string strXmlAddNewTrack = "<Movie><Track TrackType=\"PdrVideoTrack\" TrackNumber=\"0\"/></Movie>";

                                        ted.ReplaceTrack("", tcMarkIn_Before.ToString(), tcMarkOut_Before.ToString(), new TC(0).ToString(), strXmlAddNewTrack);

                                        Console.WriteLine("Added track index: {0}  ID: {1}", trackOrderNumber, trackID);
                                    }

                                    ted.AddTrack(GetURI(strClipToAdd), cSTrackInfo.TrackId, tcMarkIn.ToString(), nMarkOut, tcOffset.ToString(), out trackOrderNumber, out trackID);
                                    Console.WriteLine("Added track index: {0}  ID: {1}", trackOrderNumber, trackID);
                                    Console.WriteLine();
                                }
                            }
                        }
                    }

                    // This runs for every target once the source has video, including targets that
                    // skipped the adding step. The first call uses an empty source URI over the
                    // target's saved range. The second uses the added clip with the caller's
                    // mark-in, mark-out and offset.
                    string xmlAddSub = @"<Movie><Track TrackType=""PdrVideoTrack"" TrackNumber=""1"" SourceNumber=""0""/></Movie>";
                    ted.ReplaceTrack("", tcMarkIn_Before.ToString(), tcMarkOut_Before.ToString(), new TC(0).ToString(), xmlAddSub);
                    ted.ReplaceTrack(GetURI(strClipToAdd), tcMarkIn.ToString(), nMarkOut, tcOffset.ToString(), xmlAddSub);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(LogType.LOG_TYPE_ERR, "[{0}] AddKeyTrack [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strClipToAdd, ex.ToString());
                return false;
            }
            finally
            {
                // Both editors are closed on every path, including the early returns and
                // exceptions. edToAdd stays null unless the target had at most one video track.
                if (ed != null)
                {
                    CloseSimpleEditor(ed);
                }
                if (edToAdd != null)
                {
                    CloseSimpleEditor(edToAdd);
                }
            }
        }


        /// <summary>
        /// Returns the app server's IsSuspended flag. When there is no app server, or reading the
        /// flag throws, it returns true, so an unavailable server is reported the same as a
        /// suspended one.
        /// </summary>
        public bool IsAppServerSuspended()
        {
            try
            {
                if (m_appServer != null)
                {
                    return m_appServer.IsSuspended;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.LOG_TYPE_ERR, "[{0}] IsAppServerSuspended -> Exception [{1}]", m_strServerName,ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// Returns the cached isMediaMgrSuspended flag and does not query the server. When
        /// m_mediaMgr is null it returns true.
        /// </summary>
        public bool IsMediaMgrSuspended()
        {
            try
            {
                if (m_mediaMgr != null)
                {
                    return isMediaMgrSuspended;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.LOG_TYPE_ERR, "[{0}] IsAppServerSuspended -> Exception [{1}]", m_strServerName,ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// Sets the suspension flag when the message contains the given text; String.Contains
        /// compares ordinally and is case-sensitive. In this file the flag is only ever set to true
        /// here and never cleared. A null message throws NullReferenceException.
        /// </summary>
        private void CheckIfMediaMgrIsSuspended(string exceptionMsg)
        {
            if (exceptionMsg.Contains("Requested Service not found"))
            {
                isMediaMgrSuspended = true;
            }
        }

        /// <summary>
        /// Returns false with exception left null when the clip does not exist or no media manager
        /// is available. exception is set only when a call throws.
        /// </summary>
        public bool RenameClip(string strClip, string strNewClipName,out Exception exception)
        {
            exception = null;
            try
            {
                if (!IsClipExist(strClip))
                {
                    return false;
                }

                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                {
                    return false;
                }
                // The Environment.TickCount values in the Pre and Post lines let the time taken by
                // the server call be read from the log. The same pair wraps server calls
                // throughout this file.
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre RenameAsset [{1}][{2}]\t{3}", m_strServerName, strClip, strNewClipName, Environment.TickCount);
                media.RenameAsset(GetURI(strClip),strNewClipName);
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post RenameAsset [{1}][{2}]\t{3}", m_strServerName, strClip, strNewClipName, Environment.TickCount);

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                Log(LogType.LOG_TYPE_ERR, "[{0}] RenameClip [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strNewClipName,ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Frame-number overload. It returns the URI string that the editor's CreateSubclip gives
        /// back, or an empty string on any rejection or failure.
        /// </summary>
        public string CreateSubclip(string strClip, string newStrClip, int nMarkin, int nMarkout,out Exception exception)
        {
            ISimpleEditor ed = null;
            exception = null;
            try
            {
                // An empty or reversed range is rejected before any server call. For example,
                // nMarkin = 100 and nMarkout = 100 returns "" without opening an editor.
                if (nMarkout <= nMarkin)
                {
                    return "";
                }

                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                {
                    return "";
                }

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                ed = media.CreateEditor(GetURI(strClip));
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                if (ed == null)
                {
                    return "";
                }

                string retVal = "";
                // With a null or empty new name, the editor is still opened and then closed in
                // finally, but no subclip is made and "" is returned.
                if (newStrClip != null && newStrClip != string.Empty)
                {
                    Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, nMarkin, nMarkout, Environment.TickCount);
                    retVal = ed.CreateSubclip(GetURI(newStrClip), nMarkin, nMarkout);
                    Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, nMarkin, nMarkout, Environment.TickCount);
                }
                
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] CreateSubclip [{1}][{2},{3}] [{4}]", m_strServerName, newStrClip, nMarkin, nMarkout, retVal);

                return retVal;
            }
            catch (Exception ex)
            {
                exception = ex;
                Log(LogType.LOG_TYPE_ERR, "[{0}] CreateSubclip [{1}][{2},{3}] -> Exception [{4}]", m_strServerName, newStrClip, nMarkin, nMarkout, ex.ToString());
                return "";
            }
            finally
            {
                if (ed != null)
                {
                    CloseSimpleEditor(ed);
                }
            }
        }


        /// <summary>
        /// Timecode overload. Unlike the int version, it does not check that mark-out is after
        /// mark-in, so any ordering is left to the editor call.
        /// </summary>
        public string CreateSubclip(string strClip, string newStrClip, TC tcMarkin, TC tcMarkout,out Exception exception)
        {
            ISimpleEditor ed = null;
            exception = null;
            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                {
                    return "";
                }



                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                ed = media.CreateEditor(GetURI(strClip));
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
            

                if (ed == null)
                {
                    return "";
                }

                string retVal = "";

                // Each timecode is converted to a string once, so the values logged are the same
                // strings passed to the editor.
                string tcMarkin_Str = tcMarkin.ToString();
                string tcMarkout_Str = tcMarkout.ToString();

                if ((newStrClip != null) && (newStrClip != string.Empty))
                {
                    Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, tcMarkin_Str, tcMarkout_Str, Environment.TickCount);
                    retVal = ed.CreateSubclip(GetURI(newStrClip), tcMarkin_Str, tcMarkout_Str);
                    
                     Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, tcMarkin_Str, tcMarkout_Str, Environment.TickCount);
                }

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] CreateSubclip [{1}][{2},{3}] [{4}]", m_strServerName, newStrClip, tcMarkin_Str, tcMarkout_Str, retVal);

                return retVal;
            }
            catch (Exception ex)
            {
                exception = ex;
                Log(LogType.LOG_TYPE_ERR, "[{0}] CreateSubclip [{1}][{2},{3}] -> Exception [{4}]", m_strServerName, newStrClip, tcMarkin.ToString(), tcMarkout.ToString(), ex.ToString());
                return "";
            }
            finally
            {
                if (ed != null)
                {
                    CloseSimpleEditor(ed);
                }
            }
        }

        /// <summary>
        /// Joins two existing clips into newStrClip by inserting each one into an editor opened on
        /// the new clip's URI. It returns false if either source is missing, the manager or editor
        /// is unavailable, or a call throws.
        /// </summary>
        public bool CreateJoinClip(string strClip1, string strClip2, string newStrClip,out Exception exception)
        {
            ISimpleEditor ed = null;
            exception = null;
            try
            {
                if (!IsClipExist(strClip1))
                {
                    return false;
                }
                if (!IsClipExist(strClip2))
                {
                    return false;
                }

                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                {
                    return false;
                }

                // if clip existes, delete it first
                if (media.AssetExists(GetURI(newStrClip)))
                {
                    Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre DeleteAsset [{1}]\t{2}", m_strServerName, newStrClip, Environment.TickCount);
                    // The delete happens before the editor is created, so if a later step fails,
                    // the asset that used to have this name is already gone.
                    media.DeleteAsset(GetURI(newStrClip));
                    Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post DeleteAsset [{1}]\t{2}", m_strServerName, newStrClip, Environment.TickCount);
                }

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, newStrClip, Environment.TickCount);
                ed = media.CreateEditor(GetURI(newStrClip));
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, newStrClip, Environment.TickCount);

                if (ed == null)
                {
                    return false;
                }

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre InsertEdit [{1}]\t{2}", m_strServerName, strClip1, Environment.TickCount);
                // Each insert passes an empty string, int.MinValue and int.MaxValue as the marks,
                // and 0 as the last argument, not a range from the caller. strClip1 is inserted
                // before strClip2.
                ed.InsertEdit(GetURI(strClip1), "", int.MinValue, int.MaxValue, 0);
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post InsertEdit [{1}]\t{2}", m_strServerName, strClip1, Environment.TickCount);

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre InsertEdit [{1}]\t{2}", m_strServerName, strClip2, Environment.TickCount);
                ed.InsertEdit(GetURI(strClip2), "", int.MinValue, int.MaxValue, 0);
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post InsertEdit [{1}]\t{2}", m_strServerName, strClip2, Environment.TickCount);

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                Log(LogType.LOG_TYPE_ERR, "[{0}] CreateJoinClip [{1}][{2}][{3}] -> Exception [{4}]", m_strServerName, strClip1, strClip2, newStrClip, ex.ToString());
                return false;
            }
            finally
            {
                if (ed != null)
                {
                    CloseSimpleEditor(ed);
                }
            }
        }



        /// <summary>
        /// Renames a bin through the manager's asynchronous operation API. It returns false if the
        /// old bin is missing, the new name already exists, the manager lacks IMediaMgr3, the
        /// operation reports errors, or a call throws.
        /// </summary>
        public bool InvokeRenameBin(string oldURI, string newBin, out object errList, out object errUriList,out Exception exception)
        {
            errList = null;
            errUriList = null;
            exception = null;
            try
            {
                if (!IsBinExist(oldURI))
                {
                    return false;
                }
                if (IsBinExist(newBin))
                {
                    return false;
                }
                // The as cast gives null when the manager object does not implement IMediaMgr3,
                // and the method then returns false.
                IMediaMgr3 media3 = GetMediaMgrInterface() as IMediaMgr3;
                if (media3 == null)
                {
                    return false;
                }

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre InvokeRenameBin [{1}][{2}]\t{3}", m_strServerName, oldURI, newBin, Environment.TickCount);
                int asyncHandle = media3.InvokeRenameBin(GetBinFullURI(oldURI), newBin);
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post InvokeRenameBin [{1}][{2}]\t{3}", m_strServerName, oldURI, newBin, Environment.TickCount);

                int nPctComplete = 0;
                string sCurrentUri = string.Empty;
                int nErrorCount = 0;
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre GetAsyncStatus \t{1}", m_strServerName, Environment.TickCount);
                // Status is read once before the loop, so an operation that is already at 100
                // percent skips the loop.
                media3.GetAsyncStatus(asyncHandle, out nPctComplete, out sCurrentUri, out nErrorCount);
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post GetAsyncStatus [Percent Complete: {1}][Current Uri: {2}][Error Count: {3}]\t{4}", m_strServerName, nPctComplete, sCurrentUri, nErrorCount, Environment.TickCount);

                // The loop polls with no pause between calls and ends only when the percentage
                // reaches 100 or a call throws. Each pass writes two debug lines.
                while (nPctComplete < 100)
                {
                    Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre GetAsyncStatus \t{1}", m_strServerName, Environment.TickCount);
                    media3.GetAsyncStatus(asyncHandle, out nPctComplete, out sCurrentUri, out nErrorCount);
                    Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post GetAsyncStatus [Percent Complete: {1}][Current Uri: {2}][Error Count: {3}]\t{4}", m_strServerName, nPctComplete, sCurrentUri, nErrorCount, Environment.TickCount);
                }

                // Waits 500 ms after the operation reports completion and before it is closed.
                System.Threading.Thread.Sleep(500);

                // CloseAsyncOp fills both error outputs, which are handed straight to the caller.
                // Either one being non-null makes the result false.
                media3.CloseAsyncOp(asyncHandle, out errList, out errUriList);

                if (errList != null || errUriList != null)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                Log(LogType.LOG_TYPE_ERR, "[{0}] InvokeRenameBin [{1}][{2}] -> Exception [{3}]", m_strServerName, oldURI, newBin, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Stripes timecode onto a clip through its editor, starting from TC(0), over totalFrame
        /// frames with the given drop-frame setting.
        /// </summary>
        public bool StripeTimeCode(string strClip, int totalFrame, bool dropFrameStatus)
        {
            // The existence check is outside the try block, so an exception it throws goes to the
            // caller instead of being logged and turned into false.
            if (!IsClipExist(strClip))
            {
                return false;
            }

            ISimpleEditor ed = null;

            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                {
                    return false;
                }

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                ed = media.CreateEditor(GetURI(strClip));
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                if (ed == null)
                {
                    return false;
                }


                // An empty video reference returns false after the editor is already open, and the
                // finally block still closes it.
                string strRef = GetVideoReference();
                if (strRef == string.Empty)
                {
                    return false;
                }

                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre StripeTimecode [{1}][{2}][{3}]\t{4}", m_strServerName, strClip, totalFrame, dropFrameStatus, Environment.TickCount);
                ed.StripeTimecode(new TC(0).ToString(), totalFrame, dropFrameStatus);
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post StripeTimecode [{1}][{2}][{3}]\t{4}", m_strServerName, strClip, totalFrame, dropFrameStatus, Environment.TickCount);
                return true;
            }
            catch (Exception ex)
            {
                Log(LogType.LOG_TYPE_ERR, "[{0}] StripeTimeCode [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, totalFrame.ToString(),ex.ToString());
                return false;
            }
            finally
            {
                if (ed != null)
                {
                    CloseSimpleEditor(ed);
                }
            }
        }

        /// <summary>
        /// Reads the clip's "dropframe" property into bStatus. The return value only says whether a
        /// value was read; bStatus stays false on every failure.
        /// </summary>
        public bool GetDropFrameStatus(string strClip, out bool bStatus)
        {
            bStatus = false;
            if (!IsClipExist(strClip))
            {
                return false;
            }

            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                {
                    return false;
                }

                string strPropertyName = "dropframe";
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, Environment.TickCount);
                object objValue = media.GetProperty(GetURI(strClip), strPropertyName);
                Log(LogType.LOG_TYPE_DEBUG, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                // The unboxing cast throws InvalidCastException if the property is not a boxed
                // bool. The catch then logs it and returns false, with bStatus still false.
                bStatus = (bool)objValue;

                return true;
            }
            catch (Exception ex)
            {
                Log(LogType.LOG_TYPE_ERR, "[{0}] GetDropFrameStatus [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, bStatus,ex.ToString());
                return false;
            }
        }

        #endregion Override Functions

        #region properity
        /// <summary>
        /// Parses the server software version each time it is read. A major version of 7 or lower
        /// is compared with ver7, and anything higher with ver8. For example, "7.2" uses ver7 and
        /// "9.0" uses ver8. With no server name it is false, and a version string that Version
        /// cannot parse throws out of the getter.
        /// </summary>
        public bool IsDisposable
        {
            get
            {
                if (!string.IsNullOrEmpty(m_strServerName))
                {
                    Version version = new Version(GetSoftwareVersion());
                    return version.Major <= 7 ? version.CompareTo(ver7) >= 0 : version.CompareTo(ver8) >= 0;
                }

                return false;
            }
        }
        /// <summary>
        /// True when the parsed software version is at or above ver8Above. It is false when there
        /// is no server name, and an unparsable version string throws.
        /// </summary>
        public bool IsVersionEight
        {
            get
            {
                if (!string.IsNullOrEmpty(m_strServerName))
                {
                    Version version = new Version(GetSoftwareVersion());
                    return version.CompareTo(ver8Above) >= 0;
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// The argument is the XML text itself, as passed to LoadXml, not a file path.
        /// </summary>
        public List<CSTrackInfo> ReadCSTrackInfor(string xml)
        {
            // IsVersionEight queries the software version again on every call, so each parse costs
            // one version lookup.
            return IsVersionEight ? ReadVersionEightTrackInfo(xml) : ReadBelowVersionEightTrackInfo(xml);
        }
        /// <summary>
        /// Parses the version-eight layout, where each track is an Asset/Track element whose type
        /// is given by the xsi:type attribute. It returns an empty list when there are no such
        /// elements. Parse errors are not caught here.
        /// </summary>
        private List<CSTrackInfo> ReadVersionEightTrackInfo(string clipToBeAddedXml)
        {
            List<CSTrackInfo> trackIDList = new List<CSTrackInfo>();
            XmlDocument clipToBeAddedXmlDoc = new XmlDocument();
            // With a null resolver, LoadXml does not fetch external resources such as DTDs while
            // loading.
            clipToBeAddedXmlDoc.XmlResolver = null;
            clipToBeAddedXmlDoc.LoadXml(clipToBeAddedXml);

            XmlNodeList nodes = clipToBeAddedXmlDoc.SelectNodes("/Asset/Track");
            if (nodes.Count > 0)
            {
                foreach (XmlNode xnTrack in nodes)
                {
                    CSTrackInfo trackInfo = new CSTrackInfo();
                    // GetNamedItem matches the attribute's qualified name. A track without
                    // xsi:type or TrackId returns null here, and reading .Value then throws
                    // NullReferenceException to the caller.
                    trackInfo.TrackType = xnTrack.Attributes.GetNamedItem("xsi:type").Value;
                    trackInfo.TrackId = xnTrack.Attributes.GetNamedItem("TrackId").Value;
                    trackInfo.IsVideoTrack = IsVideoTrack(trackInfo.TrackType);

                    if (trackInfo.IsVideoTrack)
                    {
                        var mediaFileNode = xnTrack.SelectSingleNode("Segment/HiResFormat/MediaFile");

                        if (mediaFileNode != null)
                        {
                            string fileName = mediaFileNode.Attributes.GetNamedItem("FileName").Value;
                            // The track number comes from the last character of the MediaFile
                            // name. A name ending in '0' gives TrackNumber 1, and any other final
                            // character gives 2. Non-video tracks, and video tracks with no
                            // MediaFile node, keep the default 0 from new CSTrackInfo().
                            string trackNumberStr = fileName.Substring(fileName.Length - 1, 1);
                            trackInfo.TrackNumber = trackNumberStr == "0" ? 1 : 2;
                        }
                    }

                    trackIDList.Add(trackInfo);
                }
            }

            return trackIDList;
        }

        /// <summary>
        /// Parses the older layout, where tracks are Track elements under XML/Data/Movie in a
        /// namespace. Here TrackType, TrackId and TrackNumber are read directly as attributes.
        /// </summary>
        private List<CSTrackInfo> ReadBelowVersionEightTrackInfo(string clipToBeAddedXml)
        {
            List<CSTrackInfo> trackIDList = new List<CSTrackInfo>();
            XmlDocument clipToBeAddedXmlDoc = new XmlDocument();
            clipToBeAddedXmlDoc.XmlResolver = null;
            clipToBeAddedXmlDoc.LoadXml(clipToBeAddedXml);

            XmlNamespaceManager spaceNameManager = new XmlNamespaceManager(clipToBeAddedXmlDoc.NameTable);
            // XPath needs a prefix bound to the namespace URI to match namespaced elements.
            // Without the "ns" mapping, the query below would match nothing.
            spaceNameManager.AddNamespace("ns", "PdrDB__1.0");
            XmlNodeList nodes = clipToBeAddedXmlDoc.SelectNodes("//ns:XML/ns:Data/ns:Movie/ns:Track", spaceNameManager);
            if (nodes.Count > 0)
            {
                foreach (XmlNode xnTrack in nodes)
                {
                    // The struct is declared without new, so all four fields must be assigned
                    // before it is added, and they are.
                    CSTrackInfo trackInfo;
                    trackInfo.TrackType = xnTrack.Attributes.GetNamedItem("TrackType").Value;
                    trackInfo.TrackId = xnTrack.Attributes.GetNamedItem("TrackId").Value;
                    // int.Parse throws FormatException on a non-numeric TrackNumber and
                    // NullReferenceException if the attribute is missing. Neither is caught here.
                    trackInfo.TrackNumber = int.Parse(xnTrack.Attributes.GetNamedItem("TrackNumber").Value);
                    trackInfo.IsVideoTrack = IsPdrVideoTrack(trackInfo.TrackType);
                    trackIDList.Add(trackInfo);
                }
            }
            return trackIDList;
        }

        /// <summary>
        /// Only the exact word "VideoTrack" counts as video. A null trackType compares unequal, so
        /// it returns false.
        /// </summary>
        private bool IsVideoTrack(string trackType)
        {
            // The comparison ignores case.
            if (string.Compare(trackType, "VideoTrack", true) == 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A value type, so each list entry and each foreach variable is a copy, and changing one does
    /// not change the list's element.
    /// </summary>
    public struct CSTrackInfo
    {
        public string TrackType;
        public int TrackNumber;
        public string TrackId;
        public bool IsVideoTrack;
    }

    public enum InfoType { NORMAL, STOLEN, TIMEOUT, UNKNOWN }
}
