/*
 * Configures and queries one media-server channel at a time by `chanIndex`, through three routes.
 * Channel mode and timecode source go through the pooled per-channel `ISimplePlayerRecorder` from
 * `ControllerPool`. Live status values come from a channel status object made per call by the app
 * server interface and closed in `finally`. Video output settings are read and written by XPath
 * against a document that links each `Channel` to its `VideoOutput` through the
 * `VideoOutputComponent` id. Each method catches every exception, logs it with `m_strServerName`,
 * and returns false, an empty string or 0 instead of throwing, so callers must check results
 * rather than rely on exceptions.
 */
using System;
using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.Control;
using GrassValley.Mseries.ChanStatus;
using GrassValley.Mseries.Status;
using GrassValley.Mseries.TransferQueue;
using GrassValley.Mseries.MediaMgr;
using GrassValley.Mseries.Editor;
using GrassValley.Mseries.ConfigMgr;

namespace MediaServerChannelController
{
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        /// <summary>
        /// Switches the channel to player mode only when `IsChannelPlayer` says it is not one
        /// already; otherwise nothing is touched and the call still succeeds. The switch needs the
        /// pooled controller for the channel and a successful eject, and then writes `channelDef`.
        /// It returns false when there is no controller, the eject fails or anything throws.
        /// </summary>
        public bool SetChannelToPlayer(int chanIndex)
        {            
            try
            {             
                if (IsChannelPlayer(chanIndex) == false)
                {
                    ISimplePlayerRecorder iSpr = ControllerPool.Instance.GetController(chanIndex);
                    if (iSpr == null) return false;                  
					// The eject runs before the property write, and a failed eject aborts the
					// switch, so the mode is never changed on a channel that could not be ejected.
					if(EjectBefChangeChannelMode(chanIndex) == false)return false;
                    // The Pre and Post lines log `Environment.TickCount` around the remote call,
                    // so the time it took can be read from the log: Pre at 50000 and Post at 50340
                    // means the property write took 340 ms.
                    Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre SetChannelProperty [{1}][{2}]\t{3}", m_strServerName, "channelDef", "KeyFillPlayer", Environment.TickCount);                    
                    iSpr.SetChannelProperty("channelDef", "KeyFillPlayer");
                    Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post SetChannelProperty [{1}][{2}]\t{3}", m_strServerName, "channelDef", "KeyFillPlayer", Environment.TickCount);
                    
                }
                // True covers both outcomes: the channel was switched, or it was already a player.
                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetChannelToPlayer [{1}] -> Exception [{2}]", m_strServerName, chanIndex, ex.ToString());
                return false;
            }
        }
        
        /// <summary>
        /// Mirror of `SetChannelToPlayer` for recorder mode. The current mode is checked with
        /// `IsChannelRecorder`, and the same controller lookup, eject-first rule and
        /// false-on-failure results apply before `channelDef` is set to `KeyFillRecorder`.
        /// </summary>
        public bool SetChannelToRecorder(int chanIndex)
        {
            try
            {
                if (IsChannelRecorder(chanIndex) == false)
                {
                    ISimplePlayerRecorder iSpr = ControllerPool.Instance.GetController(chanIndex);
                    if (iSpr == null) return false;                    
					if(EjectBefChangeChannelMode(chanIndex) == false)return false;
					Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre SetChannelProperty [{1}][{2}]\t{3}", m_strServerName, "channelDef", "KeyFillRecorder", Environment.TickCount);                    
                    iSpr.SetChannelProperty("channelDef", "KeyFillRecorder");
                    Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post SetChannelProperty [{1}][{2}]\t{3}", m_strServerName, "channelDef", "KeyFillRecorder", Environment.TickCount);
                }
                // Reached both after a switch and when `IsChannelRecorder` already reported
                // recorder mode.
                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetChannelToRecorder [{1}] -> Exception [{2}]", m_strServerName, chanIndex, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads the `assetUri` status of the channel through a status object made just for this
        /// call. Returns an empty string when the app server interface or the status object is
        /// unavailable, or when the read throws.
        /// </summary>
        public string GetCurrentLoadedClipName(int chanIndex)
        {
            string cur_clipName = "";
      
            // Declared outside the `try` so the `finally` block can close whatever was created,
            // whichever path leaves the method.
            IChanStatus ips = null;

            try
            {
                IAppServer  iAppServer = GetAppServerInterface();
                if (iAppServer == null) return cur_clipName;
                ips = iAppServer.CreateChanStatus(m_strAppName, chanIndex);
                // An early return here still runs the `finally` block, but `ips` is null then, so
                // nothing is closed.
                if (ips == null) return cur_clipName;

                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre GetStatus [assetUri]\t{1}", m_strServerName, Environment.TickCount);
                // The cast passes a null status value through unchanged, so the method can return
                // null rather than "". A non-string value throws `InvalidCastException`, which is
                // caught and leaves "" as the result.
                cur_clipName = (string)ips.GetStatus("assetUri");
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post GetStatus [assetUri]\t{1}", m_strServerName, Environment.TickCount);

            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetCurrentLoadedClip -> Exception [{1}]", m_strServerName, ex.ToString());
            }
            finally
            {
                if (ips != null)
                    CloseChanStatus(ips);
            }
            return cur_clipName;
         }
		
        /// <summary>
        /// The return value says whether the query worked; the `out` value carries the
        /// `referencepresent` flag. `status` is set to false first, so callers always get a defined
        /// value, and false with a false return means "unknown", not "absent".
        /// </summary>
        public bool GetReferencePresentStatus(int chanIndex, out bool status)
        {
            status = false;
            bool cur_status = false;

            IChanStatus ips = null;
          
            try
            {
                IAppServer iAppServer = GetAppServerInterface();
                if (iAppServer == null) return false;
                ips = iAppServer.CreateChanStatus(m_strAppName, chanIndex);
                if (ips == null) return false;
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre GetStatus [referencepresent]\t{1}", m_strServerName, Environment.TickCount);
                // Unboxing to `bool` throws if the status value is null or of another type. That
                // exception is caught, so the method returns false and `status` stays false.
                cur_status = (bool)ips.GetStatus("referencepresent");
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post GetStatus [referencepresent]\t{1}", m_strServerName, Environment.TickCount);
                // `status` is written only after the read and both log calls succeed, so a failure
                // part way never leaves a half-read value in it.
                status = cur_status;

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetReferencePresentStatus [referencepresent] -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
            finally
            {
                // As in the other status readers, the per-call status object is released here on
                // every path once it has been created.
                if (ips != null)
                    CloseChanStatus(ips);
            }
        }  
        /// <summary>
        /// Same pattern as `GetReferencePresentStatus`, reading the `referencelocked` flag. The
        /// return value reports whether the query itself succeeded, and the `out` value holds the
        /// flag only then.
        /// </summary>
        public bool GetReferenceLockedStatus(int chanIndex, out bool status)
        {
            status = false;
            bool cur_status = false;

            IChanStatus ips = null;
 
            try
            {
                IAppServer iAppServer = GetAppServerInterface();
                if (iAppServer == null) return false;
                ips = iAppServer.CreateChanStatus(m_strAppName, chanIndex);
                if (ips == null) return false;
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre GetStatus [referencelocked]\t{1}", m_strServerName, Environment.TickCount);
                // A null or non-bool value makes this unboxing throw. The caller then sees false
                // with `status` false.
                cur_status = (bool)ips.GetStatus("referencelocked");
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post GetStatus [referencelocked]\t{1}", m_strServerName, Environment.TickCount);
                status = cur_status;

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetReferenceLockedStatus [referencelocked] -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
            finally
            {
                if (ips != null)
                    CloseChanStatus(ips);
            }
        }   		  
        /// <summary>
        /// Same pattern, reading the `ancvitcpresent` flag into `status`. Returns false if the
        /// interface, the status object or the read fails.
        /// </summary>
        public bool GetANCVITCPresentStatus(int chanIndex, out bool status)
        {
            status = false;
            bool cur_status = false;

            IChanStatus ips = null;
         
            try
            {
                IAppServer iAppServer = GetAppServerInterface();
                if (iAppServer == null) return false;
                ips = iAppServer.CreateChanStatus(m_strAppName, chanIndex);
                if (ips == null) return false;
                
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre GetStatus [ancvitcpresent]\t{1}", m_strServerName, Environment.TickCount );
                // The cast has the same rule as the other flag readers: only a boxed `bool` is
                // accepted.
                cur_status = (bool)ips.GetStatus("ancvitcpresent");
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post GetStatus [ancvitcpresent]\t{1}", m_strServerName, Environment.TickCount);
                status = cur_status;

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}]] GetAncVITCPresentStatus [ancvitcpresent] -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
            finally
            {
                if (ips != null)
                    CloseChanStatus(ips);
            }
        }
        /// <summary>
        /// Same pattern, reading the `ancltcpresent` flag. The per-call status object is closed in
        /// `finally`.
        /// </summary>
        public bool GetANCLTCPresentStatus(int chanIndex, out bool status)
        {
            status = false;
            bool cur_status = false;

            IChanStatus ips = null;

            try
            {
                IAppServer iAppServer = GetAppServerInterface();
                if (iAppServer == null) return false;
                ips = iAppServer.CreateChanStatus(m_strAppName, chanIndex);
                if (ips == null) return false;
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre GetStatus [ancltcpresent]\t{1}", m_strServerName, Environment.TickCount );
                // As in the other flag readers, the boxed result must be a `bool` for this line to
                // succeed.
                cur_status = (bool)ips.GetStatus("ancltcpresent");
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post GetStatus [ancltcpresent]\t{1}", m_strServerName, Environment.TickCount);
                status = cur_status;

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetANCLTCPresentStatus [ancltcpresent] -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
            finally
            {
                if (ips != null)
                    CloseChanStatus(ips);
            }
        }
        /// <summary>
        /// Reads `aspectRatioConversion` from the `VideoOutput` element whose id equals the
        /// `VideoOutputComponent` id listed under the matching `Channel`. Any exception, including
        /// a failed lookup that throws, yields an empty string.
        /// </summary>
        public string GetAspectRatioConversionMode(int chanIndex)
        {
            string aspectRatioConversionMode = "";

            try
            {
                // For `chanIndex` 3, the inner path
                // `//Channel[@channelIndex="3"]/Video/VideoOutputComponent/@id` yields an id such
                // as "out3". The outer predicate then picks the `VideoOutput` with that id. The
                // index is compared as a quoted string, so it must match the attribute text
                // exactly.
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/@aspectRatioConversion", chanIndex);
                aspectRatioConversionMode = GetXmlAttributeValue(strXPath);
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetAspectRatioConversionMode -> Exception [{1}]", m_strServerName, ex.ToString());
            }

            return aspectRatioConversionMode;
        }
        /// <summary>
        /// Same two-step lookup as `GetAspectRatioConversionMode`, reading the `stillPlayMode`
        /// attribute. Returns "" on exception.
        /// </summary>
        public string GetStillPlayMode(int chanIndex)
        {
            string stillPlayMode = "";

            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/@stillPlayMode", chanIndex);
                stillPlayMode = GetXmlAttributeValue(strXPath);
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetStillPlayMode -> Exception [{1}]", m_strServerName, ex.ToString());
            }

            return stillPlayMode;
        }

        /// <summary>
        /// Same lookup, reading `testMode`. Returns "" on exception.
        /// </summary>
        public string GetTestMode(int chanIndex)
        {
            string testMode = "";

            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/@testMode", chanIndex);
                testMode = GetXmlAttributeValue(strXPath);
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetTestMode -> Exception [{1}]", m_strServerName, ex.ToString());
            }

            return testMode;
        }

        /// <summary>
        /// Reads `line1` from the `VideoOutputVitc` child of the channel's `VideoOutput`.
        /// </summary>
        public int GetVITCLine1(int chanIndex)
        {
            int line1 = 0;

            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputVitc/@line1", chanIndex);
                // `Convert.ToInt32` turns a null string into 0 and throws `FormatException` on
                // text such as "abc", which is caught. Either way the result is 0, so 0 can mean a
                // real zero, a missing value or unreadable text.
                line1 = Convert.ToInt32(GetXmlAttributeValue(strXPath));
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetVITCLine1 -> Exception [{1}]", m_strServerName, ex.ToString());
            }

            return line1;
        }

        /// <summary>
        /// Same as `GetVITCLine1` for the `line2` attribute, with the same 0-on-null-or-failure
        /// rule.
        /// </summary>
        public int GetVITCLine2(int chanIndex)
        {
            int line2 = 0;

            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputVitc/@line2", chanIndex);
                line2 = Convert.ToInt32(GetXmlAttributeValue(strXPath));
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetVITCLine2 -> Exception [{1}]", m_strServerName, ex.ToString());
            }

            return line2;
        }

        /// <summary>
        /// Reads `videoSampleOffset` from the `VideoOutputTiming` child. A null value, unparsable
        /// text or an exception all give 0.
        /// </summary>
        public int GetVideoSampleOffset(int chanIndex)
        {
            int sampleOffset = 0;

            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming/@videoSampleOffset", chanIndex);
                sampleOffset = Convert.ToInt32(GetXmlAttributeValue(strXPath));
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetVideoSampleOffset -> Exception [{1}]", m_strServerName, ex.ToString());
            }

            return sampleOffset;
        }
        
        /// <summary>
        /// Reads `videoLineOffset` from the `VideoOutputTiming` child, with the same 0 fallback as
        /// the other integer readers.
        /// </summary>
        public int GetVideoLineOffset(int chanIndex)
        {
            int lineOffset = 0;

            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming/@videoLineOffset", chanIndex);
                lineOffset = Convert.ToInt32(GetXmlAttributeValue(strXPath));
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetVideoLineOffset -> Exception [{1}]", m_strServerName, ex.ToString());
            }

            return lineOffset;
        }

        /// <summary>
        /// Reads the `timermode` channel property and converts it to `ETimerMode`. Returns false
        /// without a controller or on any exception; `eTM` then keeps `INTERNAL_TIMER`.
        /// </summary>
        public bool GetTimecodeSource(int chanIndex, out MediaServerChannelControllerGlobals.ETimerMode eTM)
        {
            eTM = MediaServerChannelControllerGlobals.ETimerMode.INTERNAL_TIMER;
            try
            {
                ISimplePlayerRecorder iSpr = ControllerPool.Instance.GetController(chanIndex);
                if (iSpr == null) return false;    
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre GetChannelProperty [{1}]\t{2}", m_strServerName, "timermode", Environment.TickCount);
                // `Enum.Parse` accepts either a member name or a numeric string.
                // `SetTimecodeSource` writes `(int)eTM`, so a value written as 2 comes back as "2"
                // and parses to the member with value 2. A numeric string not defined in the enum
                // still parses without error. A null property makes `ToString` throw, giving
                // false.
                eTM = (MediaServerChannelControllerGlobals.ETimerMode)Enum.Parse(typeof(MediaServerChannelControllerGlobals.ETimerMode), iSpr.GetChannelProperty("timermode").ToString());
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post GetChannelProperty [{1}]\t{2}", m_strServerName, "timermode", Environment.TickCount);
                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetTimecodeSource [{1}] -> Exception [{2}]", m_strServerName, chanIndex, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads the `ltctimerinput` channel property and maps its text to `ELTCTimerMode`. Returns
        /// false without a controller or when the read or cast throws.
        /// </summary>
        public bool GetLTCTimecodeSource(int chanIndex, out MediaServerChannelControllerGlobals.ELTCTimerMode eTM)
        {
            eTM = MediaServerChannelControllerGlobals.ELTCTimerMode.LTC_INTERNAL;
            try
            {
                ISimplePlayerRecorder iSpr = ControllerPool.Instance.GetController(chanIndex);
                if (iSpr == null) return false;
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre GetChannelProperty [{1}]\t{2}", m_strServerName, "ltctimerinput", Environment.TickCount);
                string strSDI = (string)iSpr.GetChannelProperty("ltctimerinput");
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post GetChannelProperty [{1}]\t{2}", m_strServerName, "ltctimerinput", Environment.TickCount);
                // The match ignores case, so "ancltc" maps to `ANC_LTC`. Any text other than LTC
                // or ANCLTC falls through with `eTM` still `LTC_INTERNAL`, and the method still
                // returns true. A null string throws at `ToUpper` and the method returns false.
                switch (strSDI.ToUpper())
                {
                    case "LTC": eTM = MediaServerChannelControllerGlobals.ELTCTimerMode.LTC_INTERNAL; break;
                    case "ANCLTC": eTM = MediaServerChannelControllerGlobals.ELTCTimerMode.ANC_LTC; break;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] GetLTCTimecodeSource [{1}] -> Exception [{2}]", m_strServerName, chanIndex, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes `aspectRatioConversion` only when that attribute already exists on the channel's
        /// `VideoOutput`; it never creates it. When the attribute is missing, nothing changes but
        /// true is still returned, so true means "no error", not "written".
        /// </summary>
        public bool SetAspectRatioConversionMode(int chanIndex, string aspectRatioConversionMode)
        {
            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]", chanIndex);
                string attrName = "aspectRatioConversion";

                // `strXPath` selects the element itself, and the attribute name is appended only
                // for this existence test. `PutXmlAttributeValue` takes the element path and the
                // attribute name separately.
                if (Exists(strXPath + "/@" + attrName))
                {
                    PutXmlAttributeValue(strXPath, attrName, aspectRatioConversionMode);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetAspectRatioConversionMode -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same guarded write as `SetAspectRatioConversionMode`, for `stillPlayMode`. A missing
        /// attribute leaves the document as it was and still returns true.
        /// </summary>
        public bool SetStillPlayMode(int chanIndex, string stillPlayMode)
        {
            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]", chanIndex);
                string attrName = "stillPlayMode";

                if (Exists(strXPath + "/@" + attrName))
                {
                    PutXmlAttributeValue(strXPath, attrName, stillPlayMode);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetStillPlayMode -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same guarded write for `testMode`. It returns true whether or not the attribute existed.
        /// </summary>
        public bool SetTestMode(int chanIndex, string testMode)
        {
            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]", chanIndex);
                string attrName = "testMode";

                if (Exists(strXPath + "/@" + attrName))
                {
                    PutXmlAttributeValue(strXPath, attrName, testMode);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetTestMode -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes the integer `line1` on the `VideoOutputVitc` element, only if the attribute
        /// already exists. `GetVITCLine1` reads back the same attribute.
        /// </summary>
        public bool SetVITCLine1(int chanIndex, int vitcLine1)
        {
            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputVitc", chanIndex);
                string attrName = "line1";

                if (Exists(strXPath + "/@" + attrName))
                {
                    PutXmlAttributeValue(strXPath, attrName, vitcLine1);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetVITCLine1 -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same as `SetVITCLine1` for `line2`. It returns true even when the attribute is absent
        /// and nothing is written.
        /// </summary>
        public bool SetVITCLine2(int chanIndex, int vitcLine2)
        {
            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputVitc", chanIndex);
                string attrName = "line2";

                if (Exists(strXPath + "/@" + attrName))
                {
                    PutXmlAttributeValue(strXPath, attrName, vitcLine2);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetVITCLine2 -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes `videoSampleOffset` on the `VideoOutputTiming` element when the attribute is
        /// present. `GetVideoSampleOffset` reads it back.
        /// </summary>
        public bool SetVideoSampleOffset(int chanIndex, int sampleOffset)
        {
            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming", chanIndex);
                string attrName = "videoSampleOffset";

                if (Exists(strXPath + "/@" + attrName))
                {
                    PutXmlAttributeValue(strXPath, attrName, sampleOffset);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetVideoSampleOffset -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes `videoLineOffset` on `VideoOutputTiming` under the same existence rule, returning
        /// true unless an exception occurs.
        /// </summary>
        public bool SetVideoLineOffset(int chanIndex, int lineOffset)
        {
            try
            {
                string strXPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming", chanIndex);
                string attrName = "videoLineOffset";

                if (Exists(strXPath + "/@" + attrName))
                {
                    PutXmlAttributeValue(strXPath, attrName, lineOffset);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetVideoLineOffset -> Exception [{1}]", m_strServerName, ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Writes the enum's numeric value to `timermode`. This pairs with `GetTimecodeSource`,
        /// whose `Enum.Parse` accepts that number back as a string. Returns false without a
        /// controller or on exception.
        /// </summary>
        public bool SetTimecodeSource(int chanIndex, MediaServerChannelControllerGlobals.ETimerMode eTM)
        {
            try
            {
                ISimplePlayerRecorder iSpr = ControllerPool.Instance.GetController(chanIndex);
                if (iSpr == null) return false;
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre SetChannelProperty [{1}]\t{2}", m_strServerName, "timermode", Environment.TickCount);
                iSpr.SetChannelProperty("timermode", (int)eTM);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post SetChannelProperty [{1}]\t{2}", m_strServerName, "timermode", Environment.TickCount);
                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetTimecodeSource [{1}] -> Exception [{2}]", m_strServerName, chanIndex, ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Maps `ELTCTimerMode` to the text `GetLTCTimecodeSource` recognises: `LTC_INTERNAL` to
        /// LTC and `ANC_LTC` to ANCLTC. Any other value, including an out-of-range cast, is written
        /// as LTC, so a round trip through get and set returns one of the two known members.
        /// </summary>
        public bool SetLTCTimecodeSource(int chanIndex, MediaServerChannelControllerGlobals.ELTCTimerMode eTM)
        {
            try
            {
                ISimplePlayerRecorder iSpr = ControllerPool.Instance.GetController(chanIndex);
                if (iSpr == null) return false;
                string strSDI;

                switch ( eTM )
                {
                    case MediaServerChannelControllerGlobals.ELTCTimerMode.LTC_INTERNAL   : strSDI = "LTC"; break;
                    case MediaServerChannelControllerGlobals.ELTCTimerMode.ANC_LTC        : strSDI = "ANCLTC"; break;
                    default: strSDI = "LTC"; break;
                }

                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Pre SetChannelProperty [{1}]\t{2}", m_strServerName, "ltctimerinput", Environment.TickCount);                
                iSpr.SetChannelProperty("ltctimerinput", strSDI);
                Log(MediaServerChannelControllerGlobals.LogType.LOG_DBG, "[{0}] Post SetChannelProperty [{1}]\t{2}", m_strServerName, "ltctimerinput", Environment.TickCount);
                
                return true;
            }
            catch (Exception ex)
            {
                Log(MediaServerChannelControllerGlobals.LogType.LOG_ERROR, "[{0}] SetLTCTimecodeSource [{1}] -> Exception [{2}]", m_strServerName, chanIndex, ex.ToString());
                return false;
            }
        }
    }
}
