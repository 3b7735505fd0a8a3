/*
 * Reads clip properties and runs clip edits for the channel controller through the media manager
 * interface, and also lists the assets in a volume and bin. The property readers and editing
 * methods first check the clip with IsClipExist. They then fetch the media manager, which is null
 * while it is suspended, turn the clip name into an "edl/cmf//" URI with GetURI, and make one
 * remote call, logging the tick count before and after it. Failures give back false, an empty
 * string or -1 rather than an exception, and every editor that gets opened is passed to
 * CloseSimpleEditor in a finally block. GetAssets reads enumeration results in pages of
 * NUM_PER_POLL names and closes the result handle on both the normal and the exception path.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using GrassValley.Mseries.Control;
using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.MediaMgr;
using GrassValley.Mseries.Editor;
using GrassValley.Mseries.ChanStatus;
using GrassValley.Mseries.ConfigMgr;
using GrassValley.Mseries.Status;
using GrassValley.Mseries.TransferQueue;
using MediaServerChannelControllerGlobals;
using MediaServerChannelController;

namespace MediaServerChannelController
{
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        /// <summary>
        /// Gives back the cached app server interface, or null while IsAppServerSuspended is true,
        /// so callers must check for null before using it.
        /// </summary>
        private IAppServer GetAppServerInterface()
        {
            IAppServer iAppServer = null;

            if (!IsAppServerSuspended())
            {
                iAppServer = m_appServer;
            }

            return iAppServer;
        }

        /// <summary>
        /// Gives back the stored proxy as is; unlike the two interface getters, it does not check
        /// for suspension.
        /// </summary>
        private AppServerMgrProxy GetAppServerMgrProxy()
        {
            return m_appServerMgrProxy;
        }

        /// <summary>
        /// Gives back the cached media manager, or null while IsMediaMgrSuspended is true. Each
        /// media-manager method below calls this inside its try block and returns its failure value
        /// when the result is null.
        /// </summary>
        private IMediaMgr GetMediaMgrInterface()
        {
            IMediaMgr iMediaMgr = null;

            if (!IsMediaMgrSuspended())
            {
                iMediaMgr = m_mediaMgr;
            }

            return iMediaMgr;
        }

        /// <summary>
        /// Builds a full clip URI from "edl/cmf//", the server name and a path. Example: server
        /// "srv", clip "Clip1", current volume "vol", bin "bin" gives "edl/cmf//srv/vol/bin/Clip1".
        /// An empty clip gives "". A null clip is not equal to string.Empty, so it reaches IndexOf
        /// and throws; the callers catch that.
        /// </summary>
        private string GetURI(string strClip)
        {
            if (strClip == string.Empty)
            {
                return "";
            }

            string strURI = "edl/cmf//" + GetServerName() + "/";

            // A name that contains ":" is taken to carry its own volume and bin path, so it is
            // appended verbatim and the current volume and bin are not consulted.
            if (strClip.IndexOf(":") != -1)
            {
                strURI += strClip;
            }
            else
            {
                string strVolume;
                string strBin;

                // If the current volume and bin can't be read, DEFAULT_VOLUME and DEFAULT_BIN are
                // used instead, so a URI is still produced.
                if (GetCurrentVolumeBin(out strVolume, out strBin))
                {
                    strURI += strVolume + "/";
                    strURI += strBin + "/";
                }
                else
                {
                    strURI += DEFAULT_VOLUME + "/";
                    strURI += NetK2ChannelController.DEFAULT_BIN + "/";
                }

                strURI += strClip;
            }

            return strURI;
        }

        /// <summary>
        /// Works like GetURI, but the argument is a bin. The current bin from GetCurrentVolumeBin
        /// is discarded and only its volume is used, and no trailing "/" is added. Example: bin
        /// "news" with volume "vol" on server "srv" gives "edl/cmf//srv/vol/news".
        /// </summary>
        private string GetBinURI(string strBin)
        {
            if (strBin == string.Empty)
            {
                return "";
            }

            string strURI = "edl/cmf//" + GetServerName() + "/";

            if (strBin.IndexOf(":") != -1)
            {
                strURI += strBin;
            }
            else
            {
                string strVolume;
                string strDefaultBin;

                if (GetCurrentVolumeBin(out strVolume, out strDefaultBin))
                {
                    strURI += strVolume + "/";
                    strURI += strBin;
                }
                else
                {
                    strURI += DEFAULT_VOLUME + "/";
                    strURI += strBin;
                }
            }

            return strURI;
        }

        /// <summary>
        /// Reverses GetURI as far as the server name. It drops everything up to and including
        /// "edl/cmf//", then the first path segment. Example: "edl/cmf//srv/vol/bin/Clip1" becomes
        /// "srv/vol/bin/Clip1" and then "vol/bin/Clip1", so the volume and bin stay in the result.
        /// </summary>
        private string GetClipFromURI(string strURI)
        {
            string strClip = strURI;
            string strClipPattern = "edl/cmf//";

            int nIndex = strClip.IndexOf(strClipPattern);

            if (nIndex != -1)
            {
                strClip = strClip.Substring(nIndex + strClipPattern.Length);
            }

            // This step runs even when the prefix was not found, so "a/b" becomes "b". A string
            // with no "/" comes back unchanged.
            nIndex = strClip.IndexOf("/");

            if (nIndex != -1)
            {
                strClip = strClip.Substring(nIndex + 1);
            }

            return strClip;
        }

                /// <summary>
                /// Fills saAssets with the asset names in the given volume and bin and returns
                /// their count. It returns -1 when the media manager is suspended or anything
                /// throws. saAssets is always a new list, and after an exception it may hold the
                /// names read before the failure.
                /// </summary>
                private int GetAssets(string strVolume, string strBin, out List<string> saAssets) 
                {
                    saAssets = new List<string>();

                    // The handle starts at 0, so the close checks below skip CloseResults when the
                    // failure came before EnumerateAssets returned.
                    int hEnumerate = 0;
                    IMediaMgr mediaMgrInterface = null;

                    try
                    {
                        mediaMgrInterface = GetMediaMgrInterface();
                        if (mediaMgrInterface == null)
                        {
                            return -1;
                        }

                        int nNumResults = 0;

                        Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);
                        // EnumerateAssets returns a result handle and, through the ref argument,
                        // the total number of results. The handle stays open until CloseResults is
                        // called on it.
                        hEnumerate = mediaMgrInterface.EnumerateAssets(strVolume, strBin, ref nNumResults);
                        Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);

                        // When there are no results, paging is skipped, but a positive handle is
                        // still closed below.
                        if (nNumResults > 0)
                        {
                            int nDataIndex = 0;
                            int nNumActual = 0;

                            // The loop keeps going while a full page comes back. Example: if
                            // NUM_PER_POLL were 100 and there were 230 assets, the pages would
                            // return 100, 100 and 30 names, and the short page ends the loop. When
                            // the total is an exact multiple of the page size, one extra request
                            // returns 0 and ends it.
                            do
                            {
                                object objAssetNames;

                                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetResultProperty EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);
                                // Asks for the "name" property of up to NUM_PER_POLL results,
                                // starting at nDataIndex. nNumActual reports how many came back
                                // and moves the index forward.
                                mediaMgrInterface.GetResultProperty(hEnumerate, "name", nDataIndex, NetK2ChannelController.NUM_PER_POLL, out nNumActual, out objAssetNames);
                                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetResultProperty EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);

                                // The result must be an object array of strings. Any other shape
                                // throws InvalidCastException, and the catch block then closes the
                                // handle and returns -1.
                                object[] objaAssetNames = (object[]) objAssetNames;

                                foreach (object objAssetName in objaAssetNames)
                                {
                                    saAssets.Add((string)objAssetName);
                                }

                                nDataIndex += nNumActual;
                            }
                            while (nNumActual > 0 && nNumActual == NetK2ChannelController.NUM_PER_POLL);
                        }

                        // Only a positive handle is treated as an open result set, and closing it
                        // here releases the enumeration on the server.
                        if (hEnumerate > 0)
                        {
                            Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre CloseResults EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);
                            mediaMgrInterface.CloseResults(hEnumerate);
                            Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post CloseResults EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);
                        }

                        return saAssets.Count;
                    }
                    catch (Exception exc)
                    {
                        // Releases the handle on the failure path too, so an exception thrown
                        // while paging does not leave the result set open.
                        if (hEnumerate > 0)
                        {
                            Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre CloseResults EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);
                            mediaMgrInterface.CloseResults(hEnumerate);
                            Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post CloseResults EnumerateAssets\t{1}", m_strServerName, System.Environment.TickCount);
                        }

                        Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetAssets -> Exception [{1}]", m_strServerName, exc.ToString());
                        return -1;
                    }
                }

        /// <summary>
        /// Reads the clip's "lengthStr" property as a string. It returns false if the clip is
        /// missing, the media manager is suspended, the value is null, or anything throws, and
        /// strClipLength then stays empty.
        /// </summary>
        public bool GetStringClipLength(string strClip, out string strClipLength)
        {
            strClipLength = string.Empty;

            // The existence check comes before the interface lookup, so a missing clip returns
            // false at once, with no remote property call and no log entry.
            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "lengthStr";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                // A value that is not a string throws InvalidCastException here, before the
                // assignment. That is why the catch block always logs the empty initial value.
                strClipLength = (string)objValue;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetStringClipLength [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strClipLength, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Opens an editor on the clip's URI and asks it to create a thumbnail at thumbnailMark. It
        /// returns true once that call returns, false on a missing clip, a suspended interface, a
        /// null editor or an exception.
        /// </summary>
        public bool CreateThumbnail(string strClip, int thumbnailMark)
        {
            if (!IsClipExist(strClip))
            {
                return false;
            }

            ISimpleEditor simpleEditor = null;
            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, System.Environment.TickCount);
                simpleEditor = mediaMgrInterface.CreateEditor(GetURI(strClip));
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, System.Environment.TickCount);

                if (simpleEditor == null)
                {
                    return false;
                }

                int currentThumbnailMark = 0;
                // GetThumbnailMark makes its own GetProperty call and catches its own exceptions,
                // and its return value is not checked here. So neither this read nor the one after
                // the thumbnail call can stop the method or change what it returns.
                GetThumbnailMark(strClip, out currentThumbnailMark);

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre CreateThumbnail [{1}][{2}]\t{3}", m_strServerName, strClip, thumbnailMark, System.Environment.TickCount);
                simpleEditor.CreateThumbnail(thumbnailMark);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post CreateThumbnail [{1}][{2}]\t{3}", m_strServerName, strClip, thumbnailMark, System.Environment.TickCount);

                GetThumbnailMark(strClip, out currentThumbnailMark);

                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] CreateThumbnail [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, thumbnailMark, exc.ToString());
                return false;
            }
            finally
            {
                // Runs on the normal path, on the early returns and after exceptions, so an editor
                // that was opened is never left open. A null editor needs no close.
                if (simpleEditor != null)
                {
                    CloseSimpleEditor(simpleEditor);
                }
            }
        }

        /// <summary>
        /// Builds newStrClip by joining strClip1 and then strClip2. Both sources must exist. Any
        /// asset already at the target name is deleted, an editor is opened on the target URI, and
        /// the two clips are inserted in that order.
        /// </summary>
        public bool CreateJoinClip(string strClip1, string strClip2, string newStrClip) 
        {
            if (!IsClipExist(strClip1))
            {
                return false;
            }

            if (!IsClipExist(strClip2))
            {
                return false;
            }

            ISimpleEditor simpleEditor = null;
            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                // Existence of the target is checked through its full URI. If DeleteAsset throws,
                // the catch block returns false before any editor is opened.
                if (mediaMgrInterface.AssetExists(GetURI(newStrClip)))
                {
                    Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre DeleteAsset [{1}]\t{2}", m_strServerName, newStrClip, System.Environment.TickCount);
                    mediaMgrInterface.DeleteAsset(GetURI(newStrClip));
                    Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post DeleteAsset [{1}]\t{2}", m_strServerName, newStrClip, System.Environment.TickCount);
                }             

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, newStrClip, System.Environment.TickCount);
                simpleEditor = mediaMgrInterface.CreateEditor(GetURI(newStrClip));
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, newStrClip, System.Environment.TickCount);

                if (simpleEditor == null)
                {
                    return false;
                }

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre InsertEdit [{1}]\t{2}", m_strServerName, strClip1, System.Environment.TickCount);
                // Each source is inserted with an empty second argument, int.MinValue and
                // int.MaxValue for the two int bounds, and 0 as the last argument. No marks are
                // read from the clip.
                simpleEditor.InsertEdit(GetURI(strClip1), "", int.MinValue, int.MaxValue, 0);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post InsertEdit [{1}]\t{2}", m_strServerName, strClip1, System.Environment.TickCount);
                
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre InsertEdit [{1}]\t{2}", m_strServerName, strClip2, System.Environment.TickCount);
                // If this second insert throws, the method returns false, but nothing is undone.
                // The deleted target and the first insert are not restored, and the editor is
                // still closed in finally.
                simpleEditor.InsertEdit(GetURI(strClip2), "", int.MinValue, int.MaxValue, 0);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post InsertEdit [{1}]\t{2}", m_strServerName, strClip2, System.Environment.TickCount);

                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] CreateJoinClip [{1}][{2}][{3}] -> Exception [{4}]", m_strServerName, strClip1, strClip2, newStrClip, exc.ToString());
                return false;
            }
            finally
            {
                if (simpleEditor != null)
                {
                    CloseSimpleEditor(simpleEditor);
                }
            }
        }

        /// <summary>
        /// Reads the clip's "thumbnailMark" property and sets thumbnailMark to 0 on every failure.
        /// The (int) unbox needs a boxed Int32 exactly; any other numeric type throws
        /// InvalidCastException, and the method then returns false.
        /// </summary>
        public bool GetThumbnailMark(string strClip, out int thumbnailMark)
        {
            thumbnailMark = 0;

            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "thumbnailMark";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                thumbnailMark = (int)objValue;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetThumbnailMark [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, thumbnailMark, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Opens an editor on strClip and asks it for a subclip from nMarkin to nMarkout. It
        /// returns the string the editor reports, or "" on any failure. Unlike the other clip
        /// methods, it does not call IsClipExist, so a missing source shows up as a null editor or
        /// an exception.
        /// </summary>
        public string CreateSubclip(string strClip, string newStrClip, int nMarkin, int nMarkout)
        {
            // Marks must form a non-empty range. Example: nMarkin 100 with nMarkout 100 or 90
            // returns "" at once, with no remote call.
            if (nMarkout <= nMarkin)
            {
                return "";
            }

            ISimpleEditor simpleEditor = null;
            IMediaMgr mediaMgrInterface = null;

            string strActualClip;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return "";
                }

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, System.Environment.TickCount);
                simpleEditor = mediaMgrInterface.CreateEditor(GetURI(strClip));
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, System.Environment.TickCount);

                if (simpleEditor == null)
                {
                    return "";
                }

                strActualClip = "";

                // With a null or empty new name, the editor is still opened and closed, but no
                // subclip is requested and "" is returned.
                if (newStrClip != null && newStrClip != string.Empty)
                {
                    Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, nMarkin, nMarkout, System.Environment.TickCount);
                    // The string the editor returns is passed back and logged unchanged, so
                    // callers should use it instead of the name they asked for.
                    strActualClip = simpleEditor.CreateSubclip(GetURI(newStrClip), nMarkin, nMarkout);
                    Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post CreateSubclip [{1}][{2},{3}]\t{4}", m_strServerName, newStrClip, nMarkin, nMarkout, System.Environment.TickCount);
                }

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] CreateSubclip [{1}][{2},{3}] [{4}]", m_strServerName, newStrClip, nMarkin, nMarkout, strActualClip);
                return strActualClip;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] CreateSubclip [{1}][{2},{3}] -> Exception [{4}]", m_strServerName, newStrClip, nMarkin, nMarkout, exc.ToString());
                return "";
            }
            finally
            {
                if (simpleEditor != null)
                {
                    CloseSimpleEditor(simpleEditor);
                }
            }
        }

        /// <summary>
        /// Reads the clip's "markIn" property as an int. nMarkIn is 0 on every failure, and the
        /// catch block logs that 0, because the unbox is the only step after the remote call that
        /// can throw.
        /// </summary>
        public bool GetIntClipMarkIn(string strClip, out int nMarkIn)
        {
            nMarkIn = 0;

            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "markIn";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                nMarkIn = (int)objValue;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetIntClipMarkIn [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, nMarkIn, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Mirrors GetIntClipMarkIn for the "markOut" property, with the same failure rules and a
        /// default of 0.
        /// </summary>
        public bool GetIntClipMarkOut(string strClip, out int nMarkOut)
        {
            nMarkOut = 0;

            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "markOut";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                nMarkOut = (int)objValue;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetIntClipMarkOut [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, nMarkOut, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Gives back the raw int of the "firstTimecodeMask" property. GetTCClipStartTime reads the
        /// same property and wraps it instead.
        /// </summary>
        public bool GetIntClipStartTime(string strClip, out int nStartTime)
        {
            nStartTime = 0;

            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "firstTimecodeMask";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                nStartTime = (int)objValue;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetIntClipStartTime [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, nStartTime, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Gives back the raw int of the "lastTimecodeMask" property, the counterpart of
        /// GetIntClipStartTime. It returns false and 0 on the same failures.
        /// </summary>
        public bool GetIntClipEndTime(string strClip, out int nEndTime)
        {
            nEndTime = 0;

            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "lastTimecodeMask";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                nEndTime = (int)objValue;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetIntClipEndTime [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, nEndTime, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads "firstTimecodeMask" like GetIntClipStartTime, but hands the value to AssignTC on a
        /// new TC. On every failure, tcStartTime stays the TC(0) set at the top.
        /// </summary>
        public bool GetTCClipStartTime(string strClip, out TC tcStartTime)
        {
            tcStartTime = new TC(0);

            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "firstTimecodeMask";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                TC tcTemp = new TC(0);
                // The boxed value is unboxed to int first, because unboxing straight to uint would
                // throw. The int is then converted to uint, which in the default unchecked context
                // keeps the bits, so -1 becomes 4294967295.
                tcTemp.AssignTC((uint) (int) objValue);
                // The value is built in tcTemp and copied into the out parameter only after
                // AssignTC returns, so an exception inside AssignTC leaves the initial TC(0).
                tcStartTime = tcTemp;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetTCClipStartTime [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, tcStartTime, exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Counterpart of GetTCClipStartTime for the "lastTimecodeMask" property. It uses the same
        /// int-then-uint conversion and leaves TC(0) in the out parameter on failure.
        /// </summary>
        public bool GetTCClipEndTime(string strClip, out TC tcEndTime)
        {
            tcEndTime = new TC(0);

            if (!IsClipExist(strClip))
            {
                return false;
            }

            IMediaMgr mediaMgrInterface = null;

            try
            {
                mediaMgrInterface = GetMediaMgrInterface();
                if (mediaMgrInterface == null)
                {
                    return false;
                }

                string strPropertyName = "lastTimecodeMask";

                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);
                object objValue = mediaMgrInterface.GetProperty(GetURI(strClip), strPropertyName);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_INFO, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, strPropertyName, System.Environment.TickCount);

                if (objValue == null)
                {
                    return false;
                }

                TC tcTemp = new TC(0);
                // The same two-step cast as in GetTCClipStartTime: an int unbox, then an unchecked
                // conversion to uint before AssignTC.
                tcTemp.AssignTC((uint) (int) objValue);
                tcEndTime = tcTemp;
                return true;
            }
            catch (Exception exc)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_TYPE_ERROR, "[{0}] GetTCClipEndTime [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, tcEndTime, exc.ToString());
                return false;
            }
        }
    }
}
