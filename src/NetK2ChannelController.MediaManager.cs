/*
 * Wraps the remote media manager so the channel controller can check, describe, list, edit,
 * consolidate and delete clips, and report the result as a bool or a count rather than an
 * exception. Each operation fetches the media manager interface afresh and usually turns a clip
 * name into a URI with GetURI. It brackets the remote call with debug log lines stamped with
 * Environment.TickCount, and turns any exception into an error log and a false or -1 result.
 * Several changing operations call IsClipExist first, so a missing clip returns false before any
 * other remote work. Enumerations open a result handle, read rows with GetResultProperty, and
 * close the handle on both the success path and the exception path.
 */
using System;
using System.Threading;
using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.ConfigMgr;
using GrassValley.Mseries.ChanStatus;
using GrassValley.Mseries.Editor;
using GrassValley.Mseries.TransferQueue;
using GrassValley.Mseries.MediaMgr;
using System.Collections.Generic;

using System.Diagnostics;
using System.Reflection;
using System.Xml;
using MediaServerChannelControllerGlobals;

namespace MediaServerChannelController
{
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        // MediaMgr
        public override bool IsClipExist(string strClip)
        {
            // Returns false both when the interface cannot be obtained and when the lookup throws,
            // so callers get the same answer for an absent clip and an unreachable server.
            IMediaMgr media = null;
            bool retval = false;

            try
            {
                media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                Log(LogType.LOG_DEBUG, "[{0}] Pre AssetExists [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                retval = media.AssetExists(GetURI(strClip));
                Log(LogType.LOG_DEBUG, "[{0}] Post AssetExists [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] IsClipExist [{1}] -> Exception [{2}]", m_strServerName, strClip, e.ToString());
                retval = false;
            }
            return retval;
        }

        public override bool GetClipAttributes(string strClip, out SClipAttributes stAttrib)
        {
            // Assigned before any check so the out parameter is valid on every false return;
            // fields not reached keep their default values.
            stAttrib = new SClipAttributes();

            if (!IsClipExist(strClip))
                return false;

            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                // The plus-separated names fix the order of the returned array, and indexes 0 to
                // 14 below depend on it, so adding or reordering a name means shifting every index
                // read that follows.
                string strProperties = "uri+movieSize+maxLength+markIn+markOut+firstTimecodeMask+lastTimecodeMask+created+modified+numV+numA+videoCompressionType+videoFormatStr+underConstruction+fileLength";
                Log(LogType.LOG_DEBUG, "[{0}] Pre GetProperty [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                object[] oaProperties = (object[])media.GetProperty(GetURI(strClip), strProperties);
                Log(LogType.LOG_DEBUG, "[{0}] Post GetProperty [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                // Fewer than 15 entries returns false instead of indexing past the end of the
                // array.
                if (oaProperties == null || oaProperties.GetLength(0) < 15)
                    return false;

                string strUri = (string)oaProperties[0];
		stAttrib.strClip = GetClipFromURI(strUri);

                // movieSize arrives boxed as uint; unboxing must use the exact boxed type, so it
                // is unboxed to uint and then narrowed to int.
                stAttrib.nMovieSize = (int)(uint)oaProperties[1];
                stAttrib.nDuration = (int)oaProperties[2];
                stAttrib.nMarkin = (int)oaProperties[3];
                stAttrib.nMarkout = (int)oaProperties[4];
                
                TC tc;
                tc = new TC(0);
                // The timecode masks arrive boxed as int and are reinterpreted as uint for
                // AssignTC; a fresh TC is built for each of start and end.
                tc.AssignTC((uint)(int)oaProperties[5]);
                stAttrib.tcStart = tc;
                tc = new TC(0);
                tc.AssignTC((uint)(int)oaProperties[6]);
                stAttrib.tcEnd = tc;
                
                stAttrib.dtCreated = (DateTime)oaProperties[7];		    
                stAttrib.dtModified = (DateTime)oaProperties[8];
                stAttrib.uVideoTracks = (uint)(int)oaProperties[9];
                stAttrib.uAudioTracks = (uint)(int)oaProperties[10];

                string strVideo = (string)oaProperties[11];
                // Comparisons ignore case, and a compression string that matches none of these
                // leaves eCompression at its default value.
                if (String.Compare(strVideo, "MpegStdDef", true) == 0 || String.Compare(strVideo, "Mpeg", true) == 0)
                    stAttrib.eCompression = EVideoCompression.VC_MPEG;
                else if (String.Compare(strVideo, "DVCPRO25", true) == 0 || String.Compare(strVideo, "DV25", true) == 0)
                    stAttrib.eCompression = EVideoCompression.VC_DV25;
                else if (String.Compare(strVideo, "DVCPRO50", true) == 0 || String.Compare(strVideo, "DV50", true) == 0)
                    stAttrib.eCompression = EVideoCompression.VC_DV50;
                else if (String.Compare(strVideo, "Jpeg", true) == 0)
                    stAttrib.eCompression = EVideoCompression.VC_JPEG;
                else if (String.Compare(strVideo, "MpegHiDef", true) == 0)
                    stAttrib.eCompression = EVideoCompression.VC_MPEGHD;

                string strFormatString = (string)oaProperties[12];
                // Checks run in order, so a format string containing both "50Hz" and "60Hz" is
                // classed as PAL; a string with no listed rate leaves eFormat at its default.
                if (strFormatString.IndexOf("50Hz") != -1 || strFormatString.IndexOf("25Hz") != -1)
                    stAttrib.eFormat = EVideoFormat.VF_PAL;
                else if (strFormatString.IndexOf("60Hz") > -1 || strFormatString.IndexOf("30Hz") != -1 || strFormatString.IndexOf("29.97Hz") != -1)
                    stAttrib.eFormat = EVideoFormat.VF_NTSC;
                
                stAttrib.bUnderConstruction = (bool)oaProperties[13];
                // Read for every clip but used only below, where it replaces the duration of a
                // clip still being recorded.
                int fileLength = (int)oaProperties[14];

                // When a clip is under construction, we need to update the duration in clip attributes.
                if (stAttrib.bUnderConstruction == true)
                    stAttrib.nDuration = fileLength;

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetClipAttributes [{1}] -> Exception [{2}]", m_strServerName, strClip, e.ToString());
            }
            return false;
        }
	
        /// <summary>
        /// On success clipProp holds one row per asset with the seven filtered values plus a
        /// thumbnail appended as an eighth element, so a row read with index 7 gets the thumbnail.
        /// </summary>
        public override bool GetClipsProperties(string strVol, string strBin, out object clipProp)
        {
            int hOp = 0;
            IMediaMgr media = null;
            clipProp = null;

            try
            {
                media = GetMediaMgrInterface();
                if (media == null)
                    return false;
                
                int nResults;

                nResults = 0;
                Log(LogType.LOG_DEBUG, "[{0}] Pre GetClipsProperties\t{1}", m_strServerName, Environment.TickCount);
                // nResults is passed by ref and comes back as the number of assets in the volume
                // and bin; hOp is the handle that must later be closed.
                hOp = media.EnumerateAssets(strVol, strBin, ref nResults);
                Log(LogType.LOG_DEBUG, "[{0}] Post GetClipsProperties\t{1}", m_strServerName, Environment.TickCount);
                if (nResults > 0)
                {
                    string strFilter = "name+videoCompressionType+assetType+dropFrame+lengthstr+modified+created";
                    int nToCopy = nResults;
                    Log(LogType.LOG_DEBUG, "[{0}] Pre GetResultProperty EnumerateAssets\t{1}", m_strServerName, Environment.TickCount);
                    // Requests all nResults rows from index 0 in a single call, unlike GetVolumes,
                    // which reads in pages.
                    media.GetResultProperty(hOp, strFilter, 0, nToCopy, out nResults, out clipProp);
                    Log(LogType.LOG_DEBUG, "[{0}] Post GetResultProperty EnumerateAsset\t{1}", m_strServerName, Environment.TickCount);
                    
                    object[] oaProperties = (object[])clipProp;
                    for (int i = 0; i < oaProperties.Length; ++i)
                    {
                        object[] oar = (object[])oaProperties[i];
                        string strName = oar[0].ToString();
		    
			// Example: volume "V", bin "default" and clip "clipA" give the URI
			// "edl/cmf//local/V/default/clipA".
			object oaURI = media.GetThumbnail("edl/cmf//local/" + strVol + "/" + strBin + "/" + strName);
			int newArraySize = oar.Length + 1;
                        object[] newObjects = new Object[newArraySize];
			oar.CopyTo(newObjects, 0);
			newObjects[newObjects.Length-1] = oaURI;
                        // Replaces the row in place; oaProperties is the same array object as
                        // clipProp, so the caller sees the extended rows.
                        oaProperties[i] = newObjects;
                    }
                }

                // A positive handle is treated as open and is closed on both the success path and
                // the exception path.
                if (hOp > 0)
                {
                    Log(LogType.LOG_DEBUG, "[{0}] Pre CloseResults EnumerateAssets\t{1}", m_strServerName, Environment.TickCount);
                    media.CloseResults(hOp);
                    Log(LogType.LOG_DEBUG, "[{0}] Post CloseResults EnumerateAssets\t{1}", m_strServerName, Environment.TickCount);
                }
                // Also returns true when the bin is empty, with clipProp left null.
                return true;
            }
            catch (Exception e)
            {
                if (hOp > 0)
                {
                    Log(LogType.LOG_DEBUG, "[{0}] Pre CloseResults EnumerateAssets\t{1}", m_strServerName, Environment.TickCount);
                    media.CloseResults(hOp);
                    Log(LogType.LOG_DEBUG, "[{0}] Post CloseResults EnumerateAssets\t{1}", m_strServerName, Environment.TickCount);
                }
                Log(LogType.LOG_ERROR, "[{0}] GetClipsProperties [{1}] -> Exception [{2}]", m_strServerName, strBin, e.ToString());
            }
            return false;
	}

	/// <summary>
	/// Takes a full URI rather than a clip name, checks that the asset exists, and returns the
	/// media manager's thumbnail object unchanged in clipProp.
	/// </summary>
	public bool GetThumbnail(string strUri, out object clipProp)
	{
	    clipProp = null;
	    try
	    {
                IMediaMgr media = null;
		media = GetMediaMgrInterface();
		if (media == null)
		    return false;
		
		if(!media.AssetExists(strUri))
		    return false;
		
		clipProp = media.GetThumbnail(strUri);
	    	return true;
	    }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetThumbnail -> Exception [{1}]", m_strServerName, e.ToString());
            }

	    return false;
	}
	
	public string GetVideoReference()
	{
	    // Stays empty when the app server is unreachable, when the attribute is absent, or when
	    // reading or parsing the configuration throws.
	    string strReferenceStandard = "";
            IConfigMgr configMgr = null;
            try
            {
                IAppServer appServer = GetAppServerInterface();

                if (appServer != null)
                {
                    configMgr = appServer.CreateConfigMgr(m_strAppName);

                    string strConfig;

                    configMgr.GetConfigXml(out strConfig);
                    XmlDocument xmlConfig = new XmlDocument();
                    xmlConfig.LoadXml(strConfig);

                    // Selects the referenceStandard attribute of SystemVideoReference; the
                    // InnerText of an attribute node is its value, which is trimmed before being
                    // returned.
                    XmlNode xmlNode = xmlConfig.SelectSingleNode("Config/System/SystemVideoReference/@referenceStandard");

                    if (xmlNode != null)
                    {
                        strReferenceStandard = xmlNode.InnerText.Trim();
                    }
                }
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetVideoReference -> Exception [{1}]", m_strServerName, e.ToString());
            }
            finally
            {
                // Runs after the catch as well, so the config manager is closed even when
                // GetConfigXml or LoadXml throws.
                if (configMgr != null)
                {
                    CloseConfigMgr(configMgr);
                }
            }
            return strReferenceStandard;
        }

        public override bool DeleteClip(string strClip)
        {
            // Existence is checked before the interface is fetched for the delete, so a missing
            // clip returns false without calling DeleteAsset.
            if (!IsClipExist(strClip))
                return false;

            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;
                Log(LogType.LOG_DEBUG, "[{0}] Pre DeleteAsset [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                media.DeleteAsset(GetURI(strClip));
                Log(LogType.LOG_DEBUG, "[{0}] Post DeleteAsset [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);

                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] DeleteClip [{1}] -> Exception [{2}]", m_strServerName, strClip, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Starts consolidation and returns the operation handle that GetAsyncOperationStatus and
        /// CompleteMediaConsolidation take as their cookie. There is no try block, so any exception
        /// reaches the caller.
        /// </summary>
        public int StartMediaConsolidation(string strClip)
        {
            IMediaMgr3 media3 = GetMediaMgrInterface() as IMediaMgr3;
            int hOp = media3.InvokeConsolidateMedia(GetURI(strClip));
            return hOp;
        }

        public void CompleteMediaConsolidation(int cookie)
        {
            // Closes the asynchronous operation and discards the error list and URI list it
            // returns.
            IMediaMgr3 media3 = GetMediaMgrInterface() as IMediaMgr3;
            object oError, oUriList;
            media3.CloseAsyncOp(cookie, out oError, out oUriList);
        }

        public bool GetAsyncOperationStatus(int cookie, out int percentage, out int errorCount)
        {
            string message = "";
            // Both outputs are zeroed first so they hold 0 when the status call throws and false
            // is returned; the status message is discarded.
            percentage = 0; errorCount = 0;
            try
            {
                IMediaMgr3 media3 = GetMediaMgrInterface() as IMediaMgr3;
                media3.GetAsyncStatus(cookie, out percentage, out message, out errorCount);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetAsyncStatus -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Consolidates the clip's media, waits for the operation to finish, and deletes the clip
        /// only if closing the operation reported no error list and no URI list. The exception
        /// output is set only when an exception is caught.
        /// </summary>
        public bool DeleteClipConsolidate(string strClip, out object errList, out object errUriList, out Exception exception)
        {
            int hOp = 0;
            IMediaMgr3 media3 = null;
            errList = null; errUriList = null; exception = null;

            if (!IsClipExist(strClip))
                return false;

            try
            {
                media3 = GetMediaMgrInterface() as IMediaMgr3;
                if (media3 == null)
                    return false;

                // Do consolidation first.
                hOp = media3.InvokeConsolidateMedia(GetURI(strClip));

                // Starting at 0 makes the loop poll the status at least once.
                int percentage = 0;
                // Polls until the operation reports 100 percent, with a 100 ms sleep on every pass,
                // then closes it. A non-null error or URI list from the close returns false, so the
                // clip is not deleted.
                while (percentage < 100)
                {
                    // retrieve progress percentage data
                    string message = "";
                    int nErrors = 0;
                    // Only percentage drives the loop; the reported error count and message are
                    // ignored here.
                    media3.GetAsyncStatus(hOp, out percentage, out message, out nErrors);
                    System.Threading.Thread.Sleep(100);
                }
                // Closing after the loop fills errList and errUriList, which are handed back to
                // the caller through the out parameters.
                media3.CloseAsyncOp(hOp, out errList, out errUriList);
                if (errList != null || errUriList != null)
                    return false;
                
                // now delete it.
                Log(LogType.LOG_DEBUG, "[{0}] Pre DeleteAsset [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                // The URI is built again from the same clip name for the delete.
                media3.DeleteAsset(GetURI(strClip));
                Log(LogType.LOG_DEBUG, "[{0}] Post DeleteAsset [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                Log(LogType.LOG_ERROR, "[{0}] DeleteClipConsolidate [{1}] -> Exception [{2}]", m_strServerName, strClip, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// The new name is passed to RenameAsset as given, while the old clip is turned into a URI;
        /// MoveClip instead converts both arguments.
        /// </summary>
        public override bool RenameClip(string strClip, string strNewClipName)
        {
            if (!IsClipExist(strClip))
                return false;
            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;
                
                Log(LogType.LOG_DEBUG, "[{0}] Pre RenameAsset [{1}][{2}]\t{3}", m_strServerName, strClip, strNewClipName, Environment.TickCount);
                media.RenameAsset(GetURI(strClip), strNewClipName);
                Log(LogType.LOG_DEBUG, "[{0}] Post RenameAsset [{1}][{2}]\t{3}", m_strServerName, strClip, strNewClipName, Environment.TickCount);
                
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] RenameClip [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strNewClipName, e.ToString());
            }
            return false;
        }

        public override bool MoveClip(string strClip, string strNewClip)
        {
            if (!IsClipExist(strClip))
                return false;

            try
            {
                IMediaMgr media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                Log(LogType.LOG_DEBUG, "[{0}] Pre MoveAsset [{1}][{2}]\t{3}", m_strServerName, strClip, strNewClip, Environment.TickCount);
                // Both source and destination are converted with GetURI, so strNewClip takes the
                // same clip-name form as strClip.
                media.MoveAsset(GetURI(strClip), GetURI(strNewClip));
                Log(LogType.LOG_DEBUG, "[{0}] Post MoveAsset [{1}][{2}]\t{3}", m_strServerName, strClip, strNewClip, Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] MoveClip [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strNewClip, e.ToString());
            }
            return false;
        }

	/// <summary>
	/// A mark value of -1 leaves that mark unchanged; for example TrimClip(clip, 100, -1) sets only
	/// the mark in, then calls EraseUnusedMedia. The marks are always set before EraseUnusedMedia
	/// is called.
	/// </summary>
	public override bool TrimClip(string strClip, int nMarkin, int nMarkout)
        {
            if (!IsClipExist(strClip))
                return false;            
            
            ISimpleEditor editor = null;
            IMediaMgr media = null;
            try
            {
                media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                Log(LogType.LOG_DEBUG, "[{0}] Pre CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                editor = media.CreateEditor(GetURI(strClip));
                Log(LogType.LOG_DEBUG, "[{0}] Post CreateEditor [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                // A null editor returns false; the finally block then has nothing to close.
                if (editor == null)
                    return false;

                if (nMarkin != -1)
                {
                    Log(LogType.LOG_DEBUG, "[{0}] Pre SetMarkIn [{1}][{2}]\t{3}", m_strServerName, strClip, nMarkin, Environment.TickCount);
                    editor.SetMarkIn(nMarkin);
                    Log(LogType.LOG_DEBUG, "[{0}] Post SetMarkIn [{1}][{2}]\t{3}", m_strServerName, strClip, nMarkin, Environment.TickCount);
                }

                if (nMarkout != -1)
                {
                    Log(LogType.LOG_DEBUG, "[{0}] Pre SetMarkOut [{1}][{2}]\t{3}", m_strServerName, strClip, nMarkout, Environment.TickCount);
                    editor.SetMarkOut(nMarkout);
                    Log(LogType.LOG_DEBUG, "[{0}] Post SetMarkOut [{1}][{2}]\t{3}", m_strServerName, strClip, nMarkout, Environment.TickCount);
                }

                Log(LogType.LOG_DEBUG, "[{0}] Pre EraseUnusedMedia [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                editor.EraseUnusedMedia();
                Log(LogType.LOG_DEBUG, "[{0}] Post EraseUnusedMedia [{1}]\t{2}", m_strServerName, strClip, Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] TrimClip [{1}][{2},{3}] -> Exception [{4}]", m_strServerName, strClip, nMarkin, nMarkout, e.ToString());
                return false;
            }
            finally
            {
                // Runs on every exit after the editor is created, including the return true and
                // the exception path, so the editor is always closed.
                if (editor != null)
                    CloseSimpleEditor(editor);
            }
	}

	public bool GetCurrentVolumeBin(out string strVolume, out string strBin)
        {
            strVolume = "";
            strBin = "";
            
            IMediaMgr media = null;
            try
            {
                media = GetMediaMgrInterface();
                if (media == null)
                    return false;

                Log(LogType.LOG_DEBUG, "[{0}] Pre GetCurrentBin\t{1}", m_strServerName, Environment.TickCount);
		// The volume and bin are passed by ref and overwritten with the manager's current values.
		media.GetCurrentBin(ref strVolume, ref strBin);
                Log(LogType.LOG_DEBUG, "[{0}] Post GetCurrentBin\t{1}", m_strServerName, Environment.TickCount);
		
		// With no current volume the first volume from GetVolumes is used. If that list is empty,
		// indexing it throws, and the catch turns that into false.
		if (strVolume == string.Empty)
		{
		    List<string> saVolume;
		    if (GetVolumes(out saVolume) == -1)
			return false;
		    
		    strVolume = saVolume[0];
		}
                return true;
            }
            catch (Exception e)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetCurrentVolumeBin -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
	}

	/// <summary>
	/// Returns the number of volume names collected, or -1 when the interface is missing or an
	/// exception occurs.
	/// </summary>
	public int GetVolumes(out List<string> saVolumes)
	{
            saVolumes = new List<string>();

            // EnumerateVolume
            int hOp = 0;
            IMediaMgr media = null;
	    
	    // iIndex is the offset of the next page to read and advances by the number of rows each
	    // call actually returned.
	    int iIndex, nTotal = 0;
	    object vProp;
	    
            try
            {
                media = GetMediaMgrInterface();
                if (media == null)
                    return -1;
		
		nTotal = 0; 
		Log(LogType.LOG_DEBUG, "[{0}] Pre EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
		hOp = media.EnumerateVolumes(ref nTotal);
		Log(LogType.LOG_DEBUG, "[{0}] Post EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
		if (nTotal > 0)
                {
		    iIndex = 0;
		    int nGot = 0;
                    // Reads NUM_PER_POLL names per call and stops on a short page. Example with
                    // NUM_PER_POLL 10 and 23 volumes: pages of 10, 10 and 3 are read, and 3 ends
                    // the loop. With exactly 20 volumes, a third call returns 0 and ends it.
                    do
                    {
			vProp = null;
			Log(LogType.LOG_DEBUG, "[{0}] Pre GetResultProperty EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
			// An empty property filter is passed, and each returned element is read as a volume
			// name string.
			media.GetResultProperty(hOp, "", iIndex, NUM_PER_POLL, out nGot, out vProp);
			Log(LogType.LOG_DEBUG, "[{0}] Post GetResultProperty EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
			object[] oaProperties = (object[])vProp;
			foreach (string strVolume in oaProperties)
			{
			    saVolumes.Add(strVolume);
			}
			iIndex += nGot;
                    }
                    while (nGot > 0 && nGot == NUM_PER_POLL);
                }
		
                if (hOp > 0)
                {
                    Log(LogType.LOG_DEBUG, "[{0}] Pre CloseResults EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
                    media.CloseResults(hOp);
                    Log(LogType.LOG_DEBUG, "[{0}] Post CloseResults EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
                }
                return saVolumes.Count;
            }
            catch (Exception e)
            {
                // The handle is closed here too, so an exception in mid-enumeration does not leave
                // the result set open.
                if (hOp > 0)
                {
                    Log(LogType.LOG_DEBUG, "[{0}] Pre CloseResults EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
                    media.CloseResults(hOp);
                    Log(LogType.LOG_DEBUG, "[{0}] Post CloseResults EnumerateVolumes\t{1}", m_strServerName, Environment.TickCount);
                }
                Log(LogType.LOG_ERROR, "[{0}] GetVolumes -> Exception [{1}]", m_strServerName, e.ToString());
            }
	    return -1;
        }
	
	private void Log(LogType eType, string strFormat, params object[] arg0) 
    {
        // Every message, debug lines included, is formatted and passed to
        // CheckIfMediaMgrIsSuspended before it is traced, so each logged call also triggers that
        // check.
        CheckIfMediaMgrIsSuspended(string.Format(strFormat, arg0));
        // Writes the formatted text to the trace listeners with the log type's enum name as the
        // category.
        Trace.WriteLine(string.Format(strFormat, arg0), eType.ToString());
	}
    }
}
