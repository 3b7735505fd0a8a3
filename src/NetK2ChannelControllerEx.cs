/*
 * Adds configuration, status and clip-query operations to the partial NetK2ChannelController
 * class. The configuration helpers obtain an IAppServer, create a config manager, fetch the whole
 * configuration XML, parse it into a new XmlDocument, run one XPath query and close the manager in
 * a finally block. The channel getters and setters use these helpers and locate a channel's
 * hardware element by matching a component id taken from the Channel element. Status and storage
 * calls go through ControllerPool, and clip queries go through the media manager by URI. Most
 * methods log failures and return a default value; AbortClipTransfer rethrows, and IsClipExist can
 * rethrow.
 */
using System;
using System.Xml;
using System.Collections;
using GrassValley.Mseries.MediaMgr;
using GrassValley.Mseries.Control;
using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.TransferQueue;
using GrassValley.Mseries.ConfigMgr;
using System.Runtime.InteropServices;
using MediaServerChannelControllerGlobals;
using System.Runtime.Remoting;
using MediaServerChannelController;
using GrassValley.Mseries.ChanStatus;


namespace MediaServerChannelController
{
    #region NetSHADOW
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        /// <summary>
        /// Gets the HD component type for the specified channel index.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <returns>The HD component type, one of: D1, R832x624p, R626x480p, YUV, RGB224p, HD.
        /// An empty string on error.</returns>
        public string GetHDComponentType(int chanIndex)
        {
            // Stays empty when the attribute is missing, the app server is unavailable or the
            // lookup fails, because GetXmlAttributeValue returns string.Empty in all of those
            // cases.
            string hdComponentType = string.Empty;

            try
            {
                // The nested predicate joins two elements. It finds the Channel whose channelIndex
                // equals chanIndex, takes its Video/VideoOutputComponent id, then selects the
                // VideoOutput with that id. For example, chanIndex 1 with a component id of "V2"
                // resolves to VideoOutput[@id="V2"]/VideoOutputAnalogComponent/@hdComponentType.
                string xmlPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputAnalogComponent/@hdComponentType", chanIndex);
                // GetXmlAttributeValue catches its own exceptions, so this catch only sees
                // failures from building the path.
                hdComponentType = GetXmlAttributeValue(xmlPath);

            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetHDComponentType -> Exception [{1}]", m_strServerName, exp.ToString());
            }

            return hdComponentType;
        }

        /// <summary>
        /// Sets the HD component type for the specified channel index.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <param name="hdComponentType">Type of the Video component. One of:
        /// D1 (Component SD video interlaced format),
        /// R832x624p (computer VGA format 832 x 624 75 Hz VESA compliant timing),
        /// R626x480p (computger VGA format 640 x 480 75 Hz VESA compliant timing),
        /// YUV,
        /// RGB224p (RGB low bandwidth),
        /// HD (Component HD video progressive or interlaced format).
        /// </param>
        /// <returns></returns>
        public bool SetHDComponentType(int chanIndex, string hdComponentType)
        {
            try
            {
                // The path stops at the element so PutXmlAttributeValue can take the attribute
                // name separately, while the existence check below appends "/@" and the name to
                // target the attribute itself.
                string xmlPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputAnalogComponent", chanIndex);
                string attributeName = "hdComponentType";
                // Only an attribute that is already present is overwritten, so a channel whose
                // output has no hdComponentType gets no new attribute. Exists and
                // PutXmlAttributeValue each open their own config manager and read or write the
                // configuration separately.
                if (Exists(xmlPath + "/@" + attributeName)== true)
                {
                    PutXmlAttributeValue(xmlPath, attributeName, hdComponentType);
                }
                // Reached whether or not the attribute existed or the write succeeded, because
                // PutXmlAttributeValue logs and swallows its own exceptions. A true result
                // therefore does not confirm that a value was stored.
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] SetHDComponentType -> Exception [{1}]", m_strServerName, exp.ToString());
                return false;
            }
        }

        /// <summary>
        /// Gets the video field offset for the specified channel index.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <returns>The video field offset.
        /// 0 on error.</returns>
        public int GetVideoFieldOffset(int chanIndex)
        {
            int videoFieldOffset = 0;

            try
            {
                string xmlPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming/@videoFieldOffset", chanIndex);
                // A missing attribute yields string.Empty, and Convert.ToInt32 throws
                // FormatException on it. The catch below then logs an error and 0 is returned, so
                // 0 cannot be told apart from a stored 0.
                videoFieldOffset = Convert.ToInt32(GetXmlAttributeValue(xmlPath));

            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetVideoFieldOffset -> Exception [{1}]", m_strServerName, exp.ToString());
            }

            return videoFieldOffset;
        }

        /// <summary>
        /// Gets the video sub-pixel offset for the specified channel index.
        /// This value corresponds to the number of 27 MHz clock cycles
        /// by which the active video begins after the occurrence of the horizontal sync.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <returns>The video sub-pixel offset.
        /// 0 on error.</returns>
        public int GetVideoSubpixelOffset(int chanIndex)
        {
            int videoSubpixelOffset = 0;

            try
            {
                // Same join as GetVideoFieldOffset but reads videoSubpixelOffset from
                // VideoOutputTiming. An empty or non-numeric value makes Convert.ToInt32 throw,
                // and the catch leaves the result at 0.
                string xmlPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming/@videoSubpixelOffset", chanIndex);
                videoSubpixelOffset = Convert.ToInt32(GetXmlAttributeValue(xmlPath));
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetVideoSubpixelOffset -> Exception [{1}]", m_strServerName, exp.ToString());
            }

            return videoSubpixelOffset;
        }

        /// <summary>
        /// Sets the video field offset for the specified channel index.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <param name="videoFieldOffset">The video field offset.</param>
        /// <returns></returns>
        public bool SetVideoFieldOffset(int chanIndex, int videoFieldOffset)
        {
            try
            {
                string xmlPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming", chanIndex);
                string attributeName = "videoFieldOffset";
                // As in SetHDComponentType, the int is written only when the attribute already
                // exists. PutXmlAttributeValue passes it through as an object.
                if (Exists(xmlPath + "/@" + attributeName)== true)
                {
                    PutXmlAttributeValue(xmlPath, attributeName, videoFieldOffset);
                }
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] SetVideoFieldOffset -> Exception [{1}]", m_strServerName, exp.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sets the video sub-pixel offset for the specified channel index.
        /// This value corresponds to the number of 27 MHz clock cycles
        /// by which the active video begins after the occurrence of the horizontal sync.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <param name="videoSubpixelOffset">The video sub-pixel offset.</param>
        /// <returns></returns>
        public bool SetVideoSubpixelOffset(int chanIndex, int videoSubpixelOffset)
        {
            try
            {
                // Targets the same VideoOutputTiming element as SetVideoFieldOffset, so both
                // offsets for a channel live on one element.
                string xmlPath = string.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputTiming", chanIndex);
                string attributeName = "videoSubpixelOffset";
                if (Exists(xmlPath + "/@" + attributeName)== true)
                {
                    PutXmlAttributeValue(xmlPath, attributeName, videoSubpixelOffset);
                }
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] SetVideoSubpixelOffset -> Exception [{1}]", m_strServerName, exp.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sets the audio test mode for the specified channel index.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <param name="testMode">The test mode: off, tone, silence.</param>
        /// <returns></returns>
        public bool SetAudioTestMode(int chanIndex, string testMode)
        {
            // Declared outside the try so the finally block can close it after a successful return
            // or an exception.
            IConfigMgr configMgr = null;

            try
            {
                IAppServer appServer = this.GetAppServerInterface();
                if (appServer != null)
                {
                    // One config manager both reads the configuration and writes every AudioOutput
                    // below.
                    configMgr = appServer.CreateConfigMgr(m_strAppName);

                    string strConfigXml;
                    configMgr.GetConfigXml(out strConfigXml);

                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities named in
                    // the configuration text.
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(strConfigXml);

                    // A channel may list several AudioOutputComponent elements, and each one
                    // points by id to a separate AudioOutput element.
                    string xmlPath = string.Format("//Channel[@channelIndex=\"{0}\"]/Audio/AudioOutputComponent", chanIndex);
                    XmlNodeList audioOutputComponentList = xDoc.SelectNodes(xmlPath);
                    // With no matching components nothing is written, yet the method still returns
                    // true.
                    if (audioOutputComponentList.Count > 0)
                    {
                        IEnumerator ieAudioOutputComponentList = audioOutputComponentList.GetEnumerator();
                        while (ieAudioOutputComponentList.MoveNext())
                        {
                            XmlNode audioOutputComponentNode = (XmlNode)ieAudioOutputComponentList.Current;
                            // A component without an id attribute makes GetNamedItem return null,
                            // and reading Value throws. The method then returns false, but
                            // testMode values already written for earlier components stay in
                            // place.
                            string outputComponentId = audioOutputComponentNode.Attributes.GetNamedItem("id").Value;

                            // The path is rebuilt for each component, targeting the AudioOutput
                            // element whose id matches, and testMode is written through the config
                            // manager rather than into the local xDoc copy.
                            xmlPath = string.Format("//AudioOutput[@id=\"{0}\"]", outputComponentId);
                            configMgr.SetConfigAttribute(xmlPath, "testMode", testMode, true);
                        }
                    }
                }

                // Also returned when GetAppServerInterface gives null, in which case nothing was
                // changed.
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] SetAudioTestMode -> Exception [{1}]", m_strServerName, exp.ToString());
                return false;
            }
            finally
            {
                if (configMgr != null)
                {
                    CloseConfigMgr(configMgr);
                }
            }
        }

        /// <summary>
        /// Gets the offline status of the specified channel index.
        /// </summary>
        /// <param name="chanIndex">The channel index.</param>
        /// <param name="status">[OUT] receives the channel offline status.</param>
        /// <returns></returns>
        public bool GetChannelOfflineStatus(int chanIndex, out bool status)
        {
            // default
            status = false;

            // Kept outside the try so the finally block can release it after any of the early
            // returns or an exception.
            IChanStatus chanStatus = null;

            try
            {
                IAppServer appServer = this.GetAppServerInterface();
                // Both early returns leave status at its default of false, so callers must check
                // the return value before trusting status.
                if (appServer == null)
                {
                    return false;
                }

                chanStatus = appServer.CreateChanStatus(m_strAppName, chanIndex);
                if (chanStatus == null)
                {
                    return false;
                }

                // The paired warning-level entries record Environment.TickCount before and after
                // the status call, so their difference gives its duration in milliseconds.
                Log(LogType.LOG_WARNING, "[{0}] Pre GetStatus [channeloffline]\t{1}", m_strServerName, System.Environment.TickCount);
                // The returned object is unboxed to bool. Any other type throws
                // InvalidCastException, which is logged before false is returned.
                status = ((bool)chanStatus.GetStatus("channeloffline"));
                Log(LogType.LOG_WARNING, "[{0}] Post GetStatus [channeloffline]\t{1}", m_strServerName, System.Environment.TickCount);
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetChannelOfflineStatus [channeloffline] -> Exception [{1}]", m_strServerName, exp.ToString());
                return false;
            }
            finally
            {
                if (chanStatus != null)
                {
                    CloseChanStatus(chanStatus);
                }
            }
        }

        #region xml Utilities

        /// <summary>
        /// Returns the trimmed text of the first node matched by xmlPath. For an attribute path
        /// this is the attribute value. It returns string.Empty when nothing matches, the app
        /// server is unavailable or any step throws, so callers cannot tell these cases apart.
        /// </summary>
        private string GetXmlAttributeValue(string xmlPath)
        {
            IConfigMgr configMgr = null;

            try
            {
                IAppServer appServer = this.GetAppServerInterface();
                if (appServer != null)
                {
                    configMgr = appServer.CreateConfigMgr(m_strAppName);

                    string strConfigXml;
                    configMgr.GetConfigXml(out strConfigXml);

                    XmlDocument xDoc = new XmlDocument();
                    // Each call parses a fresh copy of the full configuration, so a value reflects
                    // the configuration at the time of that call only.
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(strConfigXml);

                    XmlNode node = xDoc.SelectSingleNode(xmlPath);
                    if (node != null)
                    {
                        // Returning from inside try still runs the finally block, so the config
                        // manager is closed before the value reaches the caller.
                        return node.InnerText.Trim();
                    }
                }
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetXmlAttributeValue -> Exception [{1}]", m_strServerName, exp.ToString());
            }
            finally
            {
                if (configMgr != null)
                {
                    CloseConfigMgr(configMgr);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes one attribute on the element at xPath through the config manager and does not
        /// read or parse the configuration first. Exceptions are logged and not rethrown, so
        /// callers get no signal that a write failed.
        /// </summary>
        public void PutXmlAttributeValue(string xPath, string attribute, object attributeValue)
        {
            IConfigMgr configMgr = null;

            try
            {
                IAppServer appServer = this.GetAppServerInterface();
                if (appServer != null)
                {
                    configMgr = appServer.CreateConfigMgr(m_strAppName);
                    // The value is passed as an object, which lets the setters pass both strings
                    // and ints.
                    configMgr.SetConfigAttribute(xPath, attribute, attributeValue, true);
                }
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] PutXmlAttributeValue -> Exception [{1}]", m_strServerName, exp.ToString());

            }
            finally
            {
                if (configMgr != null)
                {
                    CloseConfigMgr(configMgr);
                }
            }
        }

        /// <summary>
        /// Checks if a specified xmlpath exist
        /// </summary>
        /// <param name="xPath">xml path</param>
        /// <returns>true if exists, false if not</returns>
        public bool Exists(string xPath)
        {
            // Opens and closes its own config manager and parses the whole configuration each
            // time. A following PutXmlAttributeValue call opens another one.
            IConfigMgr configMgr = null;

            try
            {
                IAppServer appServer = this.GetAppServerInterface();
                if (appServer != null)
                {
                    configMgr = appServer.CreateConfigMgr(m_strAppName);

                    string strConfigXml;
                    configMgr.GetConfigXml(out strConfigXml);

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(strConfigXml);

                    // SelectSingleNode returns null when the path matches nothing. A malformed
                    // XPath throws, which is logged and turned into false below.
                    XmlNode node = xDoc.SelectSingleNode(xPath);
                    if (node != null)
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] Exists -> Exception [{1}]", m_strServerName, exp.ToString());
            }
            finally
            {
                if (configMgr != null)
                {
                    CloseConfigMgr(configMgr);
                }
            }

            // Also reached when the app server is unavailable or an exception was logged, so false
            // means either "absent" or "could not check".
            return false;
        }

        /// <summary>
        /// Returns the matched node from a private parsed copy of the configuration, or null. The
        /// config manager is closed before the node is returned, and editing the node does not
        /// change the stored configuration.
        /// </summary>
        private XmlNode TrySelectSingleNode(string xmlPath)
        {
            IConfigMgr configMgr = null;

            try
            {
                IAppServer appServer = GetAppServerInterface();
                if (appServer != null)
                {
                    configMgr = appServer.CreateConfigMgr(m_strAppName);

                    string strConfigXml;
                    configMgr.GetConfigXml(out strConfigXml);

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(strConfigXml);

                    // The node keeps its owner document alive, so callers can still run relative
                    // queries on it, as TrySelectNodes does.
                    return xDoc.SelectSingleNode(xmlPath);
                }
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] TrySelectSingleNode -> Exception [{1}]", m_strServerName, exp.ToString());
            }
            finally
            {
                if (configMgr != null)
                {
                    CloseConfigMgr(configMgr);
                }
            }

            return null;
        }

        #endregion xml Utilities

        /// <summary>
        /// Returns the maxDataRate attribute of the channel's VideoCodec element as a long, or 0
        /// when the element or attribute is missing or the value does not parse.
        /// </summary>
        public long GetMaxMpegDataRate(int chanIndex)
        {
            try
            {
                XmlNode videoCodecNode = null;
                string xmlPath = string.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]", chanIndex);
                // Checks that the codec element exists before reading the attribute. The
                // configuration is therefore fetched and parsed twice, once here and once in
                // GetXmlAttributeValue.
                videoCodecNode = TrySelectSingleNode(xmlPath);
                if (videoCodecNode != null)
                {
                    // Appending "/@maxDataRate" to the element path turns it into an attribute
                    // path for GetXmlAttributeValue.
                    string strVal = GetXmlAttributeValue(xmlPath + "/@maxDataRate");
                    if (!string.IsNullOrEmpty(strVal))
                        return Convert.ToInt64(strVal);
                    else
                        return 0;
                }
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetMaxMpegDataRate -> Exception [{1}]", m_strServerName, exp.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Returns 50 or 25 from the channel's codec settings: 50 when the VideoCodec element has a
        /// Dv50 attribute or its Mpeg profileLevel is "422P@HL" or "MP@HL", otherwise 25. For
        /// example, profileLevel "MP@ML" with no Dv50 attribute gives 25.
        /// </summary>
        public long GetMaxSDDataRate(int chanIndex)
        {
            // Test if SD codec is of IMX variety or DVCPRO50
            string sdCodecType = string.Empty;
            string xmlPath = string.Empty; ;
            long maxDVCDataRate = 0;
            bool bContained50Tag = false;
            try
            {
                // An empty string comes back when there is no Mpeg element or profileLevel
                // attribute, and that falls through to 25 unless Dv50 is present.
                xmlPath = string.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Mpeg/@profileLevel", chanIndex);
                sdCodecType = GetXmlAttributeValue(xmlPath);

                xmlPath = string.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]", chanIndex);
                // Only the presence of the Dv50 attribute matters here; its value is never read.
                if (Exists(xmlPath + "/@Dv50"))
                {
                    bContained50Tag = true;
                }

                // 422P@HL and MP@HL will be present in the IMX data sets
                if (bContained50Tag || sdCodecType == "422P@HL" || sdCodecType == "MP@HL")
                    maxDVCDataRate = 50;
                else
                    maxDVCDataRate = 25;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetMaxSDDataRate -> Exception [{1}]", m_strServerName, exp.ToString());
            }

            // 0 is returned only if an exception escapes the helpers, because both helpers catch
            // their own errors.
            return maxDVCDataRate;
        }

        /// <summary>
        /// Returns the channel's VideoCodec element from a parsed snapshot of the configuration, or
        /// null when it is missing or the lookup fails.
        /// </summary>
        public XmlNode GetVideoCodecComponent(int chanIndex)
        {
            try
            {
                string xmlPath = string.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]", chanIndex);
                return TrySelectSingleNode(xmlPath);
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetVideoCodecComponent -> Exception [{1}]", m_strServerName, exp.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns a list of XML nodes describing the slomo capable Player/Recorders present
        /// in the system.
        /// </summary>
        /// <param name="chanIndex"></param>
        /// <returns></returns>
        public XmlNodeList GetSloMoRecorderNodeList(int chanIndex)
        {
            try
            {
                XmlNode node = GetVideoCodecComponent(chanIndex);
                // Relative XPath over the codec element's children. XPath compares numEncoders as
                // a number, so a child with numEncoders="2" and sloMoCapable="true" matches. A
                // non-numeric numEncoders compares false. A null codec node makes TrySelectNodes
                // return null, while a node with no matching children gives an empty list.
                return TrySelectNodes(node, "*[@numEncoders>1 and @sloMoCapable=\"true\"]");
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetSloMoRecorderNodeList -> Exception [{1}]", m_strServerName, exp.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns a list of Player/Recorders that support the K2KeyFillPlayer interface;
        /// that is, they have >1 video encoder.
        /// </summary>
        /// <param name="chanIndex"></param>
        /// <returns></returns>
        public XmlNodeList GetCamKeyFillPlayerRecorderNodeList(int chanIndex)
        {
            try
            {
                XmlNode node = GetVideoCodecComponent(chanIndex);
                // Same as the slow-motion query without the sloMoCapable test, so every child with
                // numEncoders greater than 1 is returned.
                return TrySelectNodes (node, "*[@numEncoders>1]");
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetCamKeyFillPlayerRecorderNodeList -> Exception [{1}]", m_strServerName, exp.ToString());
                return null;
            }
        }

        /// <summary>
        /// Runs a relative XPath against node. A null node or an invalid expression throws inside,
        /// is logged and gives null.
        /// </summary>
        private XmlNodeList TrySelectNodes(XmlNode node, string xmlPath)
        {
            try
            {
                // The query runs on the node's detached snapshot document, so no config manager is
                // needed here.
                return node.SelectNodes(xmlPath);
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] TrySelectNodes -> Exception [{1}]", m_strServerName, exp.ToString());
            }

            return null;
        }

        /// <summary>
        /// Asks the transfer queue to abort the item with this token. It returns false only when no
        /// queue is set, and otherwise logs and rethrows any exception from AbortXfrItem.
        /// </summary>
        public bool AbortClipTransfer(int token)
        {
            try
            {
                if (m_xfrQueue == null)
                    return false;

                m_xfrQueue.AbortXfrItem(token);
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] AbortClipTransfer -> Exception [{1}]", m_strServerName, exp.ToString());
                throw exp;
            }
        }

        /// <summary>
        /// Reads the player/recorder state string for a channel from the shared ControllerPool.
        /// status keeps STATUS_UNKNOWN when no controller exists or the call throws, and the method
        /// then returns false.
        /// </summary>
        public bool GetStatus(int chanIndex, out string status)
        {
            // Default
            status = MediaServerChannelController.STATUS_UNKNOWN;

            try
            {
                // The pool is a process-wide singleton, so every controller instance asks the same
                // pool for a channel's player.
                ISimplePlayerRecorder player = ControllerPool.Instance.GetController(chanIndex);
                if (player == null)
                {
                    Log(LogType.LOG_ERROR, "[{0}] GetStatus -> Could not get ISimplePlayerRecorder interface", m_strServerName);
                    return false;
                }
                // State is read directly with no mapping, so callers such as WaitForStatus compare
                // raw state strings.
                status = player.State;
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetStatus -> Exception [{1}]", m_strServerName, exp.ToString());                
                return false;
            }
        }

        /// <summary>
        /// Gets the disk storage information.
        /// </summary>
        /// <param name="chanIndex"></param>
        /// <param name="timeRemaining"></param>
        /// <returns></returns>
        public bool GetStorage(int chanIndex, out string timeRemaining)
        {
            // Default
            bool result = false;
            // Passed by ref below, so it must be assigned first. It stays empty whenever no
            // storage call is made.
            timeRemaining = string.Empty;

            try
            {
                // Get config iface
                ISimplePlayerRecorder player = ControllerPool.Instance.GetController(chanIndex);
                // The player is cast to ISimpleController for the storage query. If it does not
                // implement that interface, the InvalidCastException is not among the caught types
                // and propagates to the caller.
                if (player != null)
                {
                    // Get the first available volume
                    string volumeName;
                    string volumeUri;
                    // When no volume is found, result stays false and nothing is logged.
                    if (GetCurrentVolumeBin(out volumeName, out volumeUri))
                    {
                        int size;        // size in hours
                        int free;        // free in hours

                        // Call GetStorage on the config iface
                        ((ISimpleController)player).GetStorage(volumeName, out size, out free, ref timeRemaining);
                        // The size and free values from the storage call are discarded. Only the
                        // time-remaining text reaches the caller.
                        result = true;
                    }
                }
                else
                {
                    Log(LogType.LOG_ERROR, "[{0}] GetStorage -> Could not get ISimpleController interface", m_strServerName);
                }
            } catch(NullReferenceException nex)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetStorage -> NullReferenceException: {1}", m_strServerName, nex.ToString());
                // Clearing isPreviouslyConnected is the only state change this method makes, and
                // it happens for null-reference, remoting and stolen-channel failures but not for
                // COM failures.
                isPreviouslyConnected = false;
            }
            catch (RemotingException rex)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetStorage -> RemotingException: {1}", m_strServerName, rex.ToString());
                isPreviouslyConnected = false;
            }
            catch (COMException comex)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetStorage -> COM Exception: {1}", m_strServerName, comex.ToString());
                
                // Do not reset the controller here, this exception can be called when the operator is ejecting the media
            }
            catch (StolenChannelException scex)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetStorage -> StolenChannelException: {1}", m_strServerName, scex.ToString());
                isPreviouslyConnected = false;
            }

            // Exceptions other than the four caught types leave the method unhandled.
            return result;
        }

        /// <summary>
        /// Waits for a specified status for the given channel
        /// </summary>
        /// <param name="chanIndex">channel index</param>
        /// <param name="status">status</param>
        /// <returns>true means the channel reached the wanted status, false otherwise</returns>
        private bool WaitForStatus(int chanIndex, string status)
        {
            // Integer subtraction in the default unchecked context stays correct across the
            // TickCount wrap. For example, a start of int.MaxValue - 10 and a later reading of
            // int.MinValue + 9 give a difference of 20 ms.
            int dwStart = System.Environment.TickCount;
            while (System.Environment.TickCount - dwStart < WAIT_STATUS_TIMEOUT)
            {
                string curStatus;
                // A failed GetStatus just counts as "not yet", so errors keep the loop polling
                // until the timeout instead of ending it early.
                if (GetStatus(chanIndex, out curStatus) && curStatus == status)
                    return true;

                // Blocks the calling thread between polls, so the whole wait can hold the caller
                // for up to WAIT_STATUS_TIMEOUT milliseconds plus one poll interval.
                System.Threading.Thread.Sleep(WAIT_STATUS_POLL);
            }

            return false;
        }

        private bool WaitForClipUnloaded(int chanIndex)
        {
            int dwStart = System.Environment.TickCount;
            while (System.Environment.TickCount - dwStart < WAIT_STATUS_TIMEOUT)
            {
                // An unloaded channel is recognised only by an empty clip name. Any non-empty name
                // keeps the loop polling.
                if (GetCurrentLoadedClipName(chanIndex) == string.Empty)
                {
                    return true;
                }

                System.Threading.Thread.Sleep(WAIT_STATUS_POLL);
            }

            return false;
        }

        /// <summary>
        /// Returns whether the media manager has an asset at the clip's URI. On an exception it
        /// logs, then rethrows when showException is true and otherwise returns false. It also
        /// returns false when no media manager is available.
        /// </summary>
        public bool IsClipExist(string strClip, bool showException)
        {
            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;

                // The warning-level pre and post entries bracket AssetExists with TickCount values
                // so its latency can be read from the log.
                Log(LogType.LOG_WARNING, "[{0}] Pre AssetExists [{1}]\t{2}", m_strServerName, strClip, System.Environment.TickCount);
                bool answer = mediaMgr.AssetExists(GetURI(strClip));
                Log(LogType.LOG_WARNING, "[{0}] Post AssetExists [{1}]\t{2}", m_strServerName, strClip, System.Environment.TickCount);
                return answer;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] IsClipExist [{1}] -> Exception [{2}]", m_strServerName, strClip, exp.ToString());
                if (showException)
                    throw exp;
                return false;
            }
        }

        /// <summary>
        /// Reads the clip's markInStr property and parses it into a TC. It returns false with a
        /// zero timecode when the clip check fails, the property is null or anything throws.
        /// </summary>
        public bool GetTCMarkInTime(string strClip, out TC tcMarkInTime)
        {
            // default
            tcMarkInTime = new TC(0);

            // The existence check runs outside the try, so whatever this overload does on failure
            // is not caught here.
            if (IsClipExist(strClip) == false)
            {
                return false;
            }

            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;


                string aPropertyName = "markInStr";

                Log(LogType.LOG_WARNING, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                object PropValue = mediaMgr.GetProperty(GetURI(strClip), aPropertyName);
                Log(LogType.LOG_WARNING, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                if (PropValue == null)
                    return false;

                TC tc = new TC(0);
                // The property is converted to text and parsed by TC.Assign. Any exception it
                // raises is caught below, leaving tcMarkInTime at its zero default.
                tc.Assign(PropValue.ToString());
                tcMarkInTime = tc;
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetTCMarkInTime [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, tcMarkInTime, exp.ToString());
                return false;
            }
        }

        /// <summary>
        /// Mirror of GetTCMarkInTime for the markOutStr property, with the same failure results.
        /// </summary>
        public bool GetTCMarkOutTime(string strClip, out TC tcMarkOutTime)
        {
            // default
            tcMarkOutTime = new TC(0);

            if (IsClipExist(strClip) == false)
            {
                return false;
            }

            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;


                string aPropertyName = "markOutStr";

                Log(LogType.LOG_WARNING, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                // This is a second media-manager round trip after the existence check, so a clip
                // removed in between yields a null property or an exception and therefore false.
                object PropValue = mediaMgr.GetProperty(GetURI(strClip), aPropertyName);
                Log(LogType.LOG_WARNING, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                if (PropValue == null)
                    return false;

                TC tc = new TC(0);
                tc.Assign(PropValue.ToString());
                tcMarkOutTime = tc;
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetTCMarkOutTime [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, tcMarkOutTime, exp.ToString());
                return false;
            }
        }

        // See K2MatrixControl.StandardToIndex for the calling syntax
        public bool GetVideoCompressionType(string strClip, out string strCompressionType)
        {
            // default
            strCompressionType = string.Empty;

            if (IsClipExist(strClip) == false)
            {
                return false;
            }

            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;

                string aPropertyName = "videoCompressionType";

                Log(LogType.LOG_WARNING, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                object PropValue = mediaMgr.GetProperty(GetURI(strClip), aPropertyName);
                Log(LogType.LOG_WARNING, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                if (PropValue == null)
                    return false;

                // A property value that is not a string throws InvalidCastException here. The
                // catch then returns false and leaves the output empty.
                strCompressionType = (string)PropValue;
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetVideoCompressionType [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strCompressionType, exp.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads the clip's videoFormatStr property as a string after checking the clip exists, and
        /// returns false with an empty output on any failure.
        /// </summary>
        public bool GetVideoFormat(string strClip, out string strVideoFormat)
        {
            // default
            strVideoFormat = string.Empty;
            if (IsClipExist(strClip) == false)
            {
                return false;
            }

            try
            {
                IMediaMgr mediaMgr = GetMediaMgrInterface();
                if (mediaMgr == null)
                    return false;

                string aPropertyName = "videoFormatStr";

                Log(LogType.LOG_WARNING, "[{0}] Pre GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                object PropValue = mediaMgr.GetProperty(GetURI(strClip), aPropertyName);
                Log(LogType.LOG_WARNING, "[{0}] Post GetProperty [{1}][{2}]\t{3}", m_strServerName, strClip, aPropertyName, System.Environment.TickCount);
                if (PropValue == null)
                    return false;

                // As in GetVideoCompressionType, this direct cast requires the property to be a
                // string.
                strVideoFormat = (string)PropValue;
                return true;
            }
            catch (Exception exp)
            {
                Log(LogType.LOG_ERROR, "[{0}] GetVideoFormat [{1}][{2}] -> Exception [{3}]", m_strServerName, strClip, strVideoFormat, exp.ToString());
                return false;
            }
        }
    }
    #endregion
}
