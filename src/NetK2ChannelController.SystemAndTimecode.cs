/*
 * Wraps a media server's remote interfaces for system queries, bin renaming, channel timecode and
 * status, configuration XML and clip editing. Each operation gets a proxy or interface from the
 * controller, returns a fallback such as false, 0 or an empty string when that interface is null,
 * and logs exceptions as FATAL instead of throwing them. RemoveQueuedClipTransfer is the one
 * method that logs and then rethrows. Channel status objects, configuration managers and clip
 * editors are created for a single call and closed in a finally block through the private Close
 * helpers. Those helpers swallow their own exceptions, so cleanup cannot replace the value a
 * method returns.
 */
using System;
using System.Collections.Generic;
using GrassValley.Mseries.Control;
using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.ConfigMgr;
using GrassValley.Mseries.ChanStatus;
using GrassValley.Mseries.MediaMgr;
using GrassValley.Mseries.Editor;
using GrassValley.Mseries.TransferQueue;
using GrassValley.Mseries.Status;
using MediaServerChannelControllerGlobals;

namespace MediaServerChannelController
{
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        /// <summary>
        /// Asks the app server manager proxy for the software identity string. The result is empty
        /// when the proxy is unavailable or the call throws, so callers cannot tell a failure from
        /// an empty reported version.
        /// </summary>
        public string GetSoftwareVersion()
        {
            string strSoftwareVersion = string.Empty;
            try
            {
                AppServerMgrProxy mSeriesCtrl = GetAppServerMgrProxy();

                if (mSeriesCtrl == null)
                    return strSoftwareVersion;

                mSeriesCtrl.GetMSeriesIdInfo(IdComp.software, out strSoftwareVersion);

                Log(LogType.INF_1, "[{0}] GetSoftwareVersion -> [{1}]", m_strServerName, strSoftwareVersion);
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] GetSoftwareVersion -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return strSoftwareVersion;
        }

        /// <summary>
        /// Pulls a hexadecimal board number out of the video identity string. It returns 0 when the
        /// proxy is missing, the string is empty, either marker is absent, or parsing throws.
        /// </summary>
        public int GetClipStoreBoardId()
        {
            string strBoardId = string.Empty;
            int nClipStoreBoard = 0;
            try
            {
                AppServerMgrProxy mSeriesCtrl = GetAppServerMgrProxy();

                if (mSeriesCtrl == null)
                    return nClipStoreBoard;

                mSeriesCtrl.GetMSeriesIdInfo(IdComp.video, out strBoardId);
                if (!string.IsNullOrEmpty(strBoardId))
                {
                    // Both markers are needed because the comma ends the board field and the
                    // prefix marks where the hex digits start. For "Board Id: 0x1A, rest", the
                    // text before the comma is "Board Id: 0x1A", removing the prefix leaves "1A",
                    // and that parses to 26. If the comma comes before the prefix, the substring
                    // keeps non-hex text, int.Parse throws, the catch logs it, and the result
                    // stays 0.
                    if (strBoardId.Contains(",") && strBoardId.Contains("Board Id: 0x"))
                    {
                        string strHexaBoardID = strBoardId.Substring(0, strBoardId.IndexOf(','));
                        strHexaBoardID = strHexaBoardID.Replace("Board Id: 0x", string.Empty).Trim();
                        // NumberStyles.HexNumber does not accept a "0x" prefix, which is why the
                        // prefix is stripped before parsing.
                        nClipStoreBoard = int.Parse(strHexaBoardID, System.Globalization.NumberStyles.HexNumber);
                    }
                }

                // The raw identity string is logged instead of the parsed number, so the log shows
                // the text the number came from.
                Log(LogType.INF_1, "[{0}] GetClipStoreBoardType -> [{1}]", m_strServerName, strBoardId);
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] GetClipStoreBoardType -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return nClipStoreBoard;
        }

        /// <summary>
        /// Builds a media manager bin URI of the form
        /// "bin/cmf//&lt;server&gt;/&lt;volume&gt;/&lt;bin&gt;". An empty name gives an empty
        /// string. Take server "SRV" and bin "News" with current volume "VOL": the result is
        /// "bin/cmf//SRV/VOL/News". A name such as "VOL:/News" contains a colon, so it is treated
        /// as already volume-qualified and appended unchanged.
        /// </summary>
        private string GetBinFullURI(string strBin)
        {
            if (strBin == string.Empty)
                return "";

            string strBinURI = "bin/cmf//" + GetServerName() + "/";
            if (strBin.IndexOf(":") != -1)
                strBinURI += strBin;
            else
            {
                string strVolName, strVolumeBinPath;
                if (GetCurrentVolumeBin(out strVolName, out strVolumeBinPath))
                {
                    strBinURI += strVolName + "/";
                    strBinURI += strBin;
                }
                else
                {
                    // When the current volume bin cannot be found, the requested name is dropped
                    // and DEFAULT_VOLUME/DEFAULT_BIN are used instead. The URI can then name a
                    // different bin than the one asked for.
                    strBinURI += DEFAULT_VOLUME + "/";
                    strBinURI += DEFAULT_BIN;
                }
            }
            return strBinURI;
        }

        /// <summary>
        /// Renames a bin as an asynchronous media manager operation. It checks that the source
        /// exists and the target does not, starts the rename, polls until the operation reports 100
        /// percent, waits 500 ms, and then closes the operation to collect error lists. Only oldURI
        /// is expanded through GetBinFullURI; newBin is passed exactly as given. The out parameters
        /// are set to null first, so every early return leaves them null.
        /// </summary>
        public bool InvokeRenameBin(string oldURI, string newBin, out object errList, out object errUriList)
        {
            errList = null;
            errUriList = null;

            try
            {
                // Check exists
                if (IsBinExist(oldURI) == false)
                    return false;

                // A target that already exists makes the call fail, so this method never renames
                // onto an existing bin.
                if (IsBinExist(newBin))
                    return false;

                // The "as" cast gives null when the media manager does not implement IMediaMgr3,
                // and that case returns false instead of throwing.
                IMediaMgr3 mediaMgr = GetMediaMgrInterface() as IMediaMgr3;
                if (mediaMgr == null)
                    return false;

                Log(LogType.INF_3, "[{0}] Pre InvokeRenameBin [{1}][{2}]\t{3}", m_strServerName, oldURI, newBin, Environment.TickCount);
                int nAsyncOpId = mediaMgr.InvokeRenameBin(GetBinFullURI(oldURI), newBin);
                Log(LogType.INF_3, "[{0}] Post InvokeRenameBin [{1}][{2}]\t{3}", m_strServerName, oldURI, newBin, Environment.TickCount);

                int nPercentComplete = 0;
                string strCurrentUri = string.Empty;
                int nErrorCount = 0;

                Log(LogType.INF_3, "[{0}] Pre GetAsyncStatus \t{1}", m_strServerName, Environment.TickCount);
                // Status is read once before the loop, so a rename that is already at 100 percent
                // never enters it.
                mediaMgr.GetAsyncStatus(nAsyncOpId, out nPercentComplete, out strCurrentUri, out nErrorCount);
                Log(LogType.INF_3, "[{0}] Post GetAsyncStatus [Percent Complete: {1}][Current Uri: {2}][Error Count: {3}]\t{4}", m_strServerName, nPercentComplete, strCurrentUri, nErrorCount, Environment.TickCount);

                // The loop ends only when the reported percentage reaches 100 or GetAsyncStatus
                // throws; a throw leaves through the catch and returns false.
                while (nPercentComplete < 100)
                {
                    Log(LogType.INF_3, "[{0}] Pre GetAsyncStatus \t{1}", m_strServerName, Environment.TickCount);
                    mediaMgr.GetAsyncStatus(nAsyncOpId, out nPercentComplete, out strCurrentUri, out nErrorCount);
                    Log(LogType.INF_3, "[{0}] Post GetAsyncStatus [Percent Complete: {1}][Current Uri: {2}][Error Count: {3}]\t{4}", m_strServerName, nPercentComplete, strCurrentUri, nErrorCount, Environment.TickCount);
                }

                System.Threading.Thread.Sleep(500);
                // CloseAsyncOp fills the caller's error lists. The rename counts as successful
                // only when both lists come back null.
                mediaMgr.CloseAsyncOp(nAsyncOpId, out errList, out errUriList);

                if ((errList != null) || (errUriList != null))
                    return false;

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] InvokeRenameBin [{1}][{2}] -> Exception [{3}]", m_strServerName, oldURI, newBin, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Removes a transfer queue entry by its token. It returns false only when no queue exists,
        /// returns true when removal does not throw, and otherwise logs and rethrows. Callers
        /// therefore see either a bool or an exception.
        /// </summary>
        public bool RemoveQueuedClipTransfer(int token)
        {
            try
            {
                if (m_xfrQueue == null)
                    return false;
                m_xfrQueue.RemoveXfrItem(token);

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] RemoveQueuedClipTransfer -> Exception [{1}]", m_strServerName, e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// Reads the channel's timecode as a string from a channel status object created for the
        /// application name and channel index, then assigns it into a TC. The out value starts as
        /// TC(0), so callers get a TC object on every path. The status object is disposed in
        /// finally whenever it was created.
        /// </summary>
        public bool GetTCCurrentTimecode(int chanIndex, out TC tcCurrentTimecode)
        {
            tcCurrentTimecode = new TC(0);
            IChanStatus chanStatus = null;
            try
            {
                IAppServer appServerIF = GetAppServerInterface();
                if (appServerIF == null)
                    return false;

                chanStatus = appServerIF.CreateChanStatus(m_strAppName, chanIndex);

                if (chanStatus == null)
                    return false;

                // If the "timecodeStr" status is not a string, the cast throws
                // InvalidCastException, which the catch turns into false.
                string strTimecode = (string)chanStatus.GetStatus("timecodeStr");
                tcCurrentTimecode.Assign(strTimecode);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] GetTCCurrentTimecode -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
            finally
            {
                if (chanStatus != null)
                    CloseChanStatus(chanStatus);
            }


        }

        /// <summary>
        /// Same lifecycle as GetTCCurrentTimecode, but reads the numeric "timecode" status. A null
        /// status returns false and leaves the output at 0.
        /// </summary>
        public bool GetIntCurrentTimecode(int chanIndex, out int nCurrentTimecode)
        {
            nCurrentTimecode = 0;
            IChanStatus chanStatus = null;
            try
            {
                IAppServer appServerIF = GetAppServerInterface();
                if (appServerIF == null)
                    return false;

                chanStatus = appServerIF.CreateChanStatus(m_strAppName, chanIndex);

                if (chanStatus == null)
                    return false;

                object objTimecode = chanStatus.GetStatus("timecode");
                if (objTimecode == null)
                    return false;

                // Unboxing needs a boxed int exactly; a boxed long or any other type throws here,
                // and the method returns false.
                nCurrentTimecode = (int)objTimecode;

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] GetIntCurrentTimecode -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
            finally
            {
                if (chanStatus != null)
                    CloseChanStatus(chanStatus);
            }
        }

        /// <summary>
        /// Sends XML to a configuration manager created for this call. True means only that
        /// SetConfigXml did not throw; this method does not call ValidateConfigXml.
        /// </summary>
        public bool SetConfigXml(string xmlData)
        {
            IConfigMgr configMgr = null;
            try
            {
                IAppServer appServerIF = GetAppServerInterface();
                if (appServerIF == null)
                    return false;

                configMgr = appServerIF.CreateConfigMgr(m_strAppName);

                if (configMgr == null)
                    return false;

                configMgr.SetConfigXml(xmlData);

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] SetConfigXml -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
            finally
            {
                if (configMgr != null)
                    CloseConfigMgr(configMgr);
            }
        }

        /// <summary>
        /// Returns the configuration manager's verdict on the XML. False is also returned for a
        /// missing interface or an exception, so false does not always mean the XML was judged
        /// invalid.
        /// </summary>
        public bool ValidateConfigXml(string xmlData)
        {
            IConfigMgr configMgr = null;
            try
            {
                IAppServer appServerIF = GetAppServerInterface();
                if (appServerIF == null)
                    return false;

                configMgr = appServerIF.CreateConfigMgr(m_strAppName);

                if (configMgr == null)
                    return false;

                // Returning from inside try still runs finally, so the manager is closed after the
                // verdict has been computed.
                return configMgr.ValidateConfigXml(xmlData);
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] ValidateConfigXml -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
            finally
            {
                if (configMgr != null)
                    CloseConfigMgr(configMgr);
            }
        }

        /// <summary>
        /// Looks up the model attribute on the Config/System element through GetXmlAttributeValue.
        /// </summary>
        public string GetSystemModel()
        {
            string strModel = "";
            try
            {
                // An empty string is returned when the lookup throws.
                string strModelXpath = "Config/System/@model";
                strModel = GetXmlAttributeValue(strModelXpath);
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] GetSystemModel -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return strModel;
        }

        /// <summary>
        /// Exceptions are logged and swallowed so that a failing close in a caller's finally block
        /// cannot replace that caller's return value. This includes an InvalidCastException when
        /// the editor does not implement IDisposable.
        /// </summary>
        private void CloseSimpleEditor(ISimpleEditor editor)
        {
            try
            {
                if (editor != null)
                {
                    // The editor is detached before it is disposed.
                    editor.Detach();
                    ((IDisposable)editor).Dispose();
                }
            }
            catch(Exception e)
            {
                Log(LogType.FATAL, "[{0}] CloseSimpleEditor -> Exception [{1}]", m_strServerName, e.ToString());
            }

        }

        /// <summary>
        /// Disposes a configuration manager created by SetConfigXml or ValidateConfigXml. Failures
        /// are logged and not rethrown.
        /// </summary>
        private void CloseConfigMgr(IConfigMgr configMgr)
        {
            try
            {
                if (configMgr != null)
                {
                    ((IDisposable)configMgr).Dispose();
                }
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] CloseConfigMgr -> Exception [{1}]", m_strServerName, e.ToString());
            }
        }

        /// <summary>
        /// Disposes the channel status objects created by the two timecode readers. Failures are
        /// logged and not rethrown.
        /// </summary>
        private void CloseChanStatus(IChanStatus chanStatus)
        {
            try
            {
                if (chanStatus != null)
                {
                    ((IDisposable)chanStatus).Dispose();
                }
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] CloseChanStatus -> Exception [{1}]", m_strServerName, e.ToString());
            }
        }

        /// <summary>
        /// True means only that the proxy's SystemRestart call returned without throwing.
        /// </summary>
        public bool SystemRestart()
        {
            try
            {
                AppServerMgrProxy mSeriesCtrl = GetAppServerMgrProxy();

                if (mSeriesCtrl == null)
                    return false;

                mSeriesCtrl.SystemRestart();

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] SystemRestart -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Compares the channel definition string exactly, so case matters. A lookup that throws
        /// gives false, the same result as a channel of another type.
        /// </summary>
        public bool IsChannelDefault(int chanIndex)
        {
            try
            {
                string strChanDef = GetChannelDef(chanIndex);
                if (strChanDef == "Default")
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {

                Log(LogType.FATAL, "[{0}] IsChannelDefault [{1}] -> Exception [{2}]", m_strServerName, chanIndex, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Same exact comparison as IsChannelDefault, against "KeyFillPlayer". Because the three
        /// checks compare one string against different literals, at most one of them is true for a
        /// given definition.
        /// </summary>
        public bool IsChannelPlayer(int chanIndex)
        {
            try
            {
                string strChanDef = GetChannelDef(chanIndex);
                if (strChanDef == "KeyFillPlayer")
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {

                Log(LogType.FATAL, "[{0}] IsChannelPlayer [{1}] -> Exception [{2}]", m_strServerName, chanIndex, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Same exact comparison, against "KeyFillRecorder".
        /// </summary>
        public bool IsChannelRecorder(int chanIndex)
        {
            try
            {
                string strChanDef = GetChannelDef(chanIndex);
                if (strChanDef == "KeyFillRecorder")
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {

                Log(LogType.FATAL, "[{0}] IsChannelRecorder [{1}] -> Exception [{2}]", m_strServerName, chanIndex, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Creates a thumbnail at the given timecode through an editor opened on the clip's URI.
        /// IsClipExist runs outside the try, so an exception it throws reaches the caller instead
        /// of being logged here.
        /// </summary>
        public bool CreateThumbnail(string strClip, TC tcThumbnailMark)
        {
            if (IsClipExist(strClip) == false)
                return false;

            ISimpleEditor editor = null;
            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;

                Log(LogType.INF_3, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                editor = mediaMgr.CreateEditor(GetURI(strClip));
                Log(LogType.INF_3, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                if (editor == null)
                    return false;

                Log(LogType.INF_3, "[{0}] Pre CreateThumbnail [{1}][{2}]\t{3}", m_strServerName, strClip, tcThumbnailMark.ToString(), Environment.TickCount);
                editor.CreateThumbnail(tcThumbnailMark.ToString());
                Log(LogType.INF_3, "[{0}] Post CreateThumbnail [{1}][{2}]\t{3}", m_strServerName, strClip, tcThumbnailMark.ToString(), Environment.TickCount);

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] CreateThumbnail [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, tcThumbnailMark.ToString(), e.ToString());
                return false;
            }
            finally
            {
                if (editor != null)
                {
                    CloseSimpleEditor(editor);
                }
            }
        }

        /// <summary>
        /// Applies the mark-in and mark-out to the clip and then calls EraseUnusedMedia, all
        /// through one editor.
        /// </summary>
        public bool TrimClip(string strClip, TC tcMarkin, TC tcMarkout)
        {
            if (IsClipExist(strClip) == false)
                return false;

            ISimpleEditor editor = null;
            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;
                Log(LogType.INF_3, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                editor = mediaMgr.CreateEditor(GetURI(strClip));
                Log(LogType.INF_3, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                if (editor == null)
                    return false;

                string strMarkIn = tcMarkin.ToString();
                string strMarkOut = tcMarkout.ToString();

                // A timecode whose string form is empty skips that mark, and the clip keeps its
                // existing mark for that side.
                if (strMarkIn != string.Empty)
                {
                    Log(LogType.INF_3, "[{0}] Pre SetMarkIn [{1}][{2}]\t{3}", m_strServerName, strClip, strMarkIn, Environment.TickCount);
                    editor.SetMarkIn(strMarkIn);
                    Log(LogType.INF_3, "[{0}] Post SetMarkIn [{1}][{2}]\t{3}", m_strServerName, strClip, strMarkIn, Environment.TickCount);
                }
                if (strMarkOut != string.Empty)
                {
                    Log(LogType.INF_3, "[{0}] Pre SetMarkOut [{1}][{2}]\t{3}", m_strServerName, strClip, strMarkOut, Environment.TickCount);
                    editor.SetMarkOut(strMarkOut);
                    Log(LogType.INF_3, "[{0}] Post SetMarkOut [{1}][{2}]\t{3}", m_strServerName, strClip, strMarkOut, Environment.TickCount);
                }
                Log(LogType.INF_3, "[{0}] Pre EraseUnusedMedia [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                // This runs after any mark changes and is called even when neither mark was set.
                editor.EraseUnusedMedia();
                Log(LogType.INF_3, "[{0}] Post EraseUnusedMedia [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] TrimClip [{1}][{2},{3}] -> Exception [{4}]", m_strServerName, strClip, tcMarkin.ToString(), tcMarkout.ToString(), e.ToString());
                return false;
            }
            finally
            {
                if (editor != null)
                {
                    CloseSimpleEditor(editor);
                }
            }
        }

        /// <summary>
        /// Makes a new clip from a range of an existing one and returns the editor's subclip id.
        /// Unlike TrimClip, it does not check that the source clip exists. It returns "" when an
        /// interface or the editor is missing, when an exception occurs, or when newStrClip is null
        /// or empty. In that last case the summary line is still logged, but no subclip is created.
        /// </summary>
        public string CreateSubclip(string strClip, string newStrClip, TC tcMarkin, TC tcMarkout)
        {
            ISimpleEditor editor = null;
            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return "";

                Log(LogType.INF_3, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                editor = mediaMgr.CreateEditor(GetURI(strClip));
                Log(LogType.INF_3, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                if (editor == null)
                    return "";

                string strSubclipId = "";
                string strMarkIn = tcMarkin.ToString();
                string strMarkOut = tcMarkout.ToString();

                if ((newStrClip != null) && (newStrClip != string.Empty))
                {
                    Log(LogType.INF_3, "[{0}] Pre CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, strMarkIn, strMarkOut, Environment.TickCount);
                    strSubclipId = editor.CreateSubclip(GetURI(newStrClip), strMarkIn, strMarkOut);
                    Log(LogType.INF_3, "[{0}] Post CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, strMarkIn, strMarkOut, Environment.TickCount);
                }
                Log(LogType.INF_3, "[{0}] CreateSubclip [{1}][{2},{3}] [{4}]", m_strServerName, newStrClip, strMarkIn, strMarkOut, strSubclipId);
                return strSubclipId;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] CreateSubclip [{1}][{2},{3}] -> Exception [{4}]", m_strServerName, newStrClip, tcMarkin.ToString(), tcMarkout.ToString(), e.ToString());
                return "";
            }
            finally
            {
                if (editor != null)
                {
                    CloseSimpleEditor(editor);
                }
            }
        }

        /// <summary>
        /// Adds the audio tracks of one clip to another through two editors. The source clip's XML
        /// is parsed into track entries. Each entry of type PdrAudioTrack or AudioTrack is added to
        /// the target, and then two ReplaceTrack calls follow. An empty track list skips all edits
        /// and still returns true.
        /// </summary>
        public bool AddAudioTrack(string strClip, string strClipToAdd, TC tcMarkIn, int nMarkOut, TC tcOffset)
        {
            ISimpleEditor editor = null;
            ISimpleEditor editorToAdd = null;
            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;

                // Both editors are created before either is checked for null, and finally closes
                // each non-null one separately. An early return after only one editor was created
                // still releases that editor.
                editor = mediaMgr.CreateEditor(GetURI(strClip));
                editorToAdd = mediaMgr.CreateEditor(GetURI(strClipToAdd));

                if (editor == null)
                    return false;
                if (editorToAdd == null)
                    return false;

                ITrackEditor trackEditor = (ITrackEditor)editor;
                if (trackEditor == null)
                    return false;
                string strTrackInformation;

                editorToAdd.GetXml("", out strTrackInformation);
                List<CSTrackInfo> trackInformationList = ReadCSTrackInfor(strTrackInformation);
                if (trackInformationList.Count > 0)
                {
                    TC tcCurrentMarkIn, tcCurrentMarkOut;
                    int outIndex;
                    string outId;
                    // The target's current marks are read before any track is added, and the first
                    // ReplaceTrack uses them.
                    GetTCMarkInTime(strClip, out tcCurrentMarkIn);
                    GetTCMarkOutTime(strClip, out tcCurrentMarkOut);
                    foreach (CSTrackInfo trackInfo in trackInformationList)
                    {
                        // string.Compare with ignoreCase true matches either audio type name
                        // regardless of case; tracks of any other type are skipped.
                        if ((string.Compare(trackInfo.TrackType, "PdrAudioTrack", true) == 0) || (string.Compare(trackInfo.TrackType, "AudioTrack", true) == 0))
                        {
                            // This diagnostic output goes to standard output and not through Log.
                            System.Console.WriteLine("Track type: {0}  number: {1}  ID: {2}", trackInfo.TrackType, trackInfo.TrackNumber, trackInfo.TrackId);
                            trackEditor.AddTrack(GetURI(strClipToAdd), trackInfo.TrackId, tcMarkIn.ToString(), nMarkOut, tcOffset.ToString(), out outIndex, out outId);
                            System.Console.WriteLine("Added track index: {0}  ID: {1}", outIndex, outId);
                            System.Console.WriteLine();
                        }
                    }
                    // Both ReplaceTrack calls use the same inline XML. The first passes an empty
                    // URI with the target's own marks and a zero offset; the second passes the
                    // source clip's URI with the caller's mark-in, mark-out and offset.
                    string inlineXML = "<Movie><Track TrackType=\"PdrAudioTrack\" /></Movie>";

                    trackEditor.ReplaceTrack("", tcCurrentMarkIn.ToString(), tcCurrentMarkOut.ToString(), new TC(0).ToString(), inlineXML);
                    trackEditor.ReplaceTrack(GetURI(strClipToAdd), tcMarkIn.ToString(), nMarkOut, tcOffset.ToString(), inlineXML);
                }
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.FATAL, "[{0}] AddAudioTrack [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strClipToAdd, e.ToString());
                return false;
            }
            finally
            {
                if (editor != null)
                {
                    CloseSimpleEditor(editor);
                }
                if (editorToAdd != null)
                {
                    CloseSimpleEditor(editorToAdd);
                }
            }
        }


    }
}
