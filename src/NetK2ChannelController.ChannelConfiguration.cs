/*
 * Reads and changes per-channel settings held in an XML configuration document through XPath
 * queries, and switches one live playback setting on a controller taken from ControllerPool. Most
 * getters build a query that finds a component element (video input, output, codec, timecode or
 * ancillary data) whose id matches the id referenced under the Channel element with the requested
 * channelIndex. They then read one attribute through GetXmlAttributeValue. Setters build the query
 * to the element, confirm with Exists that the attribute is already there, and only then write it
 * with PutXmlAttributeValue. The Has methods only test whether particular format child elements
 * exist. Every method catches its own exceptions, logs them with m_strServerName, and returns an
 * empty string or false instead of throwing.
 */
using System;
using GrassValley.Mseries.Control;

using LogType = MediaServerChannelControllerGlobals.LogType;

namespace MediaServerChannelController
{

    public partial class NetK2ChannelController : MediaServerChannelController
    {

        /// <summary>
        /// Turns playback E-to-E on or off for one channel on the live controller rather than in
        /// the XML document. It returns true when the controller ends up in the requested state,
        /// including when it was already there, and false when no controller is found, the value
        /// does not stick, or an exception is thrown.
        /// </summary>
        public bool SetEEMode(int chanIndex, bool bOn)
        {
            try
            {
                // The channel index is passed straight to the pool. A null result means there is
                // nothing to drive for that index, so the method reports failure without logging.
                ISimplePlayerRecorder spr = ControllerPool.Instance.GetController(chanIndex);
                if (spr == null)
                {
                    return false;
                }

                // The property is written only when it differs from the request, so asking for the
                // current state costs one read and no write.
                if (spr.PlaybackEtoE != bOn)
                {
                    // Environment.TickCount is in milliseconds, so the difference between this
                    // debug line and the one after the write shows how long the property set took
                    // on the device.
                    this.Log(LogType.Debug, "[{0}] Pre PlaybackEtoE\t{1}", m_strServerName, Environment.TickCount);
                    spr.PlaybackEtoE = bOn;
                    this.Log(LogType.Debug, "[{0}] Post PlaybackEtoE\t{1}", m_strServerName, Environment.TickCount);

                    // The property is read back after writing. A controller that accepts the set
                    // without changing state is reported as a failure instead of being assumed to
                    // have worked.
                    if (spr.PlaybackEtoE != bOn)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the pool lookup or the property access ends here, so callers
                // only ever see false and never an exception.
                this.Log(LogType.Error, "[{0}] SetEEMode -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }

 
        public String GetVideoInputFormat(int chanIndex)
        {
            String res = string.Empty;  

            try
            {
                // The inner path gives the id attribute(s) under the matching channel's
                // VideoInputComponent. The outer predicate keeps any VideoInput whose id equals
                // one of them. The index is compared as quoted text, so chanIndex 2 matches
                // channelIndex="2" but not "02", and a negative index becomes "-1" and usually
                // matches nothing.
                string query = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]/@videoInputFormat", chanIndex);
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                // The error is only logged, and res keeps its empty-string start value. Callers
                // cannot tell a failed read from an empty attribute.
                this.Log(LogType.Error, "[{0}] GetVideoInputFormat -> Exception [{1}]", m_strServerName, e.ToString());             
            }
            return res;
        }

        /// <summary>
        /// Writes videoInputFormat on the channel's VideoInput element. The query here stops at the
        /// element, because PutXmlAttributeValue takes the element path and the attribute name
        /// separately.
        /// </summary>
        public bool SetVideoInputFormat(int chanIndex, String videoInputFormat)
        {
            try
            {
                string query = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]", chanIndex);
                String attribute = "videoInputFormat";

                // The attribute is written only if it already exists, so this method never adds a
                // new attribute to the document. The same Exists-then-Put pattern is used by every
                // setter in this class.
                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, videoInputFormat);
                }
                // True is returned whether or not the write happened. When the attribute is absent
                // the call does nothing and still reports success, so a true result only means
                // that nothing threw.
                return true;

            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetVideoInputFormat -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }
        
        /// <summary>
        /// Returns true if the channel's video input lists either a Format525_29_97Hz_2To1 or a
        /// Format625_25Hz_2To1 child under VideoInputFormat. Finding either one of the two
        /// standard-definition formats is enough.
        /// </summary>
        public bool HasInputFormatPAL(int chanIndex)
        {
            try
            {
                string queryNTSC = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]/VideoInputFormat/Format525_29_97Hz_2To1", chanIndex);
                string queryPAL = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]/VideoInputFormat/Format625_25Hz_2To1", chanIndex);

                // The || short-circuits, so the second query runs only when the first element is
                // absent.
                if (Exists(queryNTSC) || Exists(queryPAL))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] HasInputFormatPAL -> Exception [{1}]", m_strServerName, e.ToString());
            }
            // Reached only after an exception has been caught and logged. A failed query therefore
            // looks the same to the caller as a missing format.
            return false;
        }

        /// <summary>
        /// Same test as the SD check, but for the 720-line progressive children
        /// Format720_59_94Hz_1To1 or Format720_50Hz_1To1 under the channel's video input.
        /// </summary>
        public bool HasInputFormat720p(int chanIndex)
        {
            try
            {
                string queryNTSC = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]/VideoInputFormat/Format720_59_94Hz_1To1", chanIndex);
                string queryPAL = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]/VideoInputFormat/Format720_50Hz_1To1", chanIndex);

                if (Exists(queryNTSC) || Exists(queryPAL))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] HasInputFormat720p -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Same test for the interlaced 1080-line children Format1080_29_97Hz_2To1 or
        /// Format1080_25Hz_2To1 under the channel's video input.
        /// </summary>
        public bool HasInputFormat1080i(int chanIndex)
        {
            try
            {
                string queryNTSC = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]/VideoInputFormat/Format1080_29_97Hz_2To1", chanIndex);
                string queryPAL = String.Format("//VideoInput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoInputComponent/@id]/VideoInputFormat/Format1080_25Hz_2To1", chanIndex);

                if (Exists(queryNTSC) || Exists(queryPAL))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] HasInputFormat1080i -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Output-side counterpart of the input SD check. It resolves the channel's
        /// VideoOutputComponent id to a VideoOutput element and looks for either SD format child
        /// under VideoOutputFormat.
        /// </summary>
        public bool HasOutputFormatPAL(int chanIndex)
        {
            try
            {
                string queryNTSC = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputFormat/Format525_29_97Hz_2To1", chanIndex);
                string queryPAL = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputFormat/Format625_25Hz_2To1", chanIndex);

                if (Exists(queryNTSC) || Exists(queryPAL))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] HasOutputFormatPAL -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Output-side 720p check. It returns true if either the 59.94 Hz or the 50 Hz progressive
        /// child is present under the channel's VideoOutputFormat.
        /// </summary>
        public bool HasOutputFormat720p(int chanIndex)
        {
            try
            {
                string queryNTSC = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputFormat/Format720_59_94Hz_1To1", chanIndex);
                string queryPAL = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputFormat/Format720_50Hz_1To1", chanIndex);

                if (Exists(queryNTSC) || Exists(queryPAL))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] HasOutputFormat720p -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
        }


        /// <summary>
        /// Output-side 1080i check. It returns true if either the 29.97 Hz or the 25 Hz interlaced
        /// child is present under the channel's VideoOutputFormat.
        /// </summary>
        public bool HasOutputFormat1080i(int chanIndex)
        {
            try
            {
                string queryNTSC = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputFormat/Format1080_29_97Hz_2To1", chanIndex);
                string queryPAL = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputFormat/Format1080_25Hz_2To1", chanIndex);

                if (Exists(queryNTSC) || Exists(queryPAL))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] HasOutputFormat1080i -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the channel's VideoOutput element has a VideoOutputInterpolation
        /// child. The element's content is not inspected, so its presence alone decides the result.
        /// </summary>
        public bool HasVideoOutputInterpolation(int chanIndex)
        {
            try
            {
                string query = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/VideoOutputInterpolation", chanIndex);

                if (Exists(query))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] HasFormat1080i -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads compressionFormat from the channel's VideoCodec element itself, not from one of
        /// its Mpeg, Avci or Xdcam children. It returns an empty string on failure.
        /// </summary>
        public String GetCompressionFormat(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/@compressionFormat", chanIndex);
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetCompressionFormat -> Exception [{1}]", m_strServerName, e.ToString());               
            }
            return res;
        }

        /// <summary>
        /// Writes compressionFormat on the VideoCodec element. SetAVCICompressionFormat writes an
        /// attribute with the same name on the Avci child, so the two methods change different
        /// nodes.
        /// </summary>
        public bool SetCompressionFormat(int chanIndex, String compressionFormat)
        {
            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]", chanIndex);
                String attribute = "compressionFormat";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, compressionFormat);
                }
                return true;

            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetCompressionFormat -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }
 
        /// <summary>
        /// Reads timerMode from the channel's Remote child. Unlike the component settings, there is
        /// no id lookup here, because the attribute sits directly under the Channel element.
        /// </summary>
        public String GetTimerMode(int chanIndex)
        {
            String timerMode = string.Empty;

            try
            {                
                string query = String.Format("//Channel[@channelIndex=\"{0}\"]/Remote/@timerMode", chanIndex);             
                timerMode = GetXmlAttributeValue(query);                
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetTimerMode -> Exception [{1}]",m_strServerName, e.ToString());              
            }
            return timerMode;
        }

        /// <summary>
        /// Writes timerMode on Channel/Remote, but only if that attribute already exists.
        /// </summary>
        public bool SetTimerMode(int chanIndex, String timerMode)
        {
            try
            {
                string query = String.Format("//Channel[@channelIndex=\"{0}\"]/Remote", chanIndex);
                String attribute = "timerMode";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, timerMode);
                }
                return true;

            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetTimerMode -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }


        /*timecode*/
        public String GetCurrentTcInput(int chanIndex)
        {
            // Reads currentTcInput from the TcCodec element referenced by the channel's
            // Timecode/TcCodecComponent id. It returns an empty string when the value cannot be
            // read.
            String res = string.Empty;          

            try
            {                
                string query = String.Format("//TcCodec[@id=//Channel[@channelIndex=\"{0}\"]/Timecode/TcCodecComponent/@id]/@currentTcInput", chanIndex);                               
                res = GetXmlAttributeValue(query);             
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetCurrentTcInput -> Exception [{1}]", m_strServerName, e.ToString());              
            }
            return res;
        }

        public bool SetCurrentTcInput(int chanIndex, String currentTcInput)
        {
            try
            {
                // The query selects the TcCodec element so that PutXmlAttributeValue can set
                // currentTcInput on it. A channel whose codec lacks the attribute is left
                // unchanged.
                string query = String.Format("//TcCodec[@id=//Channel[@channelIndex=\"{0}\"]/Timecode/TcCodecComponent/@id]", chanIndex);
                String attribute = "currentTcInput";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, currentTcInput);
                }
                return true;

            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetCurrentTcInput -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }


        /// <summary>
        /// Reads genMode from the TcGenerator element that the channel references through
        /// Timecode/TcGeneratorComponent. It follows the same id indirection as the codec lookup
        /// above.
        /// </summary>
        public String GetGeneratorMode(int chanIndex)
        {
            String res = string.Empty;

            try
            {             
                string query = String.Format("//TcGenerator[@id=//Channel[@channelIndex=\"{0}\"]/Timecode/TcGeneratorComponent/@id]/@genMode", chanIndex);
                res = GetXmlAttributeValue(query);            
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetGeneratorMode -> Exception [{1}]", m_strServerName, e.ToString());              
            }
            return res;
        }

        /// <summary>
        /// Writes genMode on the channel's TcGenerator element when the attribute is present.
        /// </summary>
        public bool SetGeneratorMode(int chanIndex, String genMode)
        {
            try
            {
                string query = String.Format("//TcGenerator[@id=//Channel[@channelIndex=\"{0}\"]/Timecode/TcGeneratorComponent/@id]", chanIndex);
                String attribute = "genMode";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, genMode);
                }
                return true;

            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetCurrentTcInput -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }

        
        /// <summary>
        /// Reads the attribute named fieldsPerRiff from the AncDataCodec element that the channel
        /// references through AncData/AncDataCodecComponent.
        /// </summary>
        public String GetFieldPerRiff(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//AncDataCodec[@id=//Channel[@channelIndex=\"{0}\"]/AncData/AncDataCodecComponent/@id]/@fieldsPerRiff", chanIndex);
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetFieldPerRiff -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return res;
        }

        /// <summary>
        /// Writes fieldsPerRiff on the channel's AncDataCodec element. The value is stored as the
        /// caller's string without any check.
        /// </summary>
        public bool SetFieldPerRiff(int chanIndex, String fieldsPerRiff)
        {
            try
            {
                string query = String.Format("//AncDataCodec[@id=//Channel[@channelIndex=\"{0}\"]/AncData/AncDataCodecComponent/@id]", chanIndex);
                String attribute = "fieldsPerRiff";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, fieldsPerRiff);
                }

                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetFieldPerRiff -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }

        /*ANC*/
        public bool GetAncDataAssigned(int chanIndex)
        {
            // Starts false so that any failure below, whether the lookup or the conversion,
            // returns false.
            bool assigned = false;         

            try
            {
                string query = String.Format("//Channel[@channelIndex=\"{0}\"]/AncData/@assigned", chanIndex);              
                // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other text,
                // such as an empty string or "1", raises a FormatException, which is logged by the
                // catch below, and the method returns false.
                assigned = Convert.ToBoolean(GetXmlAttributeValue(query));             
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetAncDataAssigned -> Exception [{1}]", m_strServerName, e.ToString());              
            }
            return assigned;
        }

        /// <summary>
        /// Stores the flag as the assigned attribute of Channel/AncData. As with the other setters,
        /// it does so only when that attribute already exists.
        /// </summary>
        public bool SetAncDataAssigned(int chanIndex, bool assigned)
        {
            try
            {
                // The literal lowercase strings are written because bool.ToString would produce
                // "True" or "False".
                String assignedStr =string.Empty;
                if (assigned)
                {
                    assignedStr = "true";
                }
                else
                {
                    assignedStr = "false";
                }

                string query = String.Format("//Channel[@channelIndex=\"{0}\"]/AncData", chanIndex);
                String attribute = "assigned";

                if (Exists(query+"/@"+ attribute))
                {
                    PutXmlAttributeValue(query, attribute, assignedStr);
                }
                
                return true;
            }
            catch(Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetAncDataAssigned -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Reads channelType directly from the Channel element with the given index. No component
        /// lookup is involved.
        /// </summary>
        public String GetChannelType(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//Channel[@channelIndex=\"{0}\"]/@channelType", chanIndex);
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetChannelType -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return res;
        }
        /// <summary>
        /// Writes channelType on the Channel element itself. The path ends at the Channel, so the
        /// attribute is set on that element.
        /// </summary>
        public bool SetChannelType(int chanIndex, String channelType)
        {
            try
            {

                string query = String.Format("//Channel[@channelIndex=\"{0}\"]", chanIndex);
                String attribute = "channelType";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, channelType);
                }

               
                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetChannelType -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads channelDef directly from the Channel element with the given index. It returns an
        /// empty string when the value is missing or the read fails.
        /// </summary>
        public String GetChannelDef(int chanIndex)
        {
            String res = string.Empty; 

            try
            {
                string query = String.Format("//Channel[@channelIndex=\"{0}\"]/@channelDef", chanIndex);                              
                res = GetXmlAttributeValue(query);                
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetChannelDef -> Exception [{1}]", m_strServerName, e.ToString());               
            }
            return res;
        }


        /// <summary>
        /// Writes channelDef on the Channel element when that attribute is already present.
        /// </summary>
        public bool SetChannelDef(int chanIndex, String channelDef)
        {
            try
            {

                string query = String.Format("//Channel[@channelIndex=\"{0}\"]", chanIndex);
                String attribute = "channelDef";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, channelDef);
                }
                
                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetChannelDef -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Reads chromaFormat from the Mpeg child of the channel's VideoCodec element. A codec
        /// without an Mpeg child leaves nothing to read.
        /// </summary>
        public String GetMPEGChromaFormat(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Mpeg/@chromaFormat", chanIndex);                
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetMPEGChromaFormat -> Exception [{1}]", m_strServerName, e.ToString());
               
            }
            return res;
        }

        /// <summary>
        /// Writes chromaFormat on the Mpeg child of the channel's VideoCodec. If that child or its
        /// attribute is missing, the Exists check skips the write.
        /// </summary>
        public bool SetMPEGChromaFormat(int chanIndex, String chromaFormat)
        {
            try
            {
                String query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Mpeg", chanIndex);
                String attribute = "chromaFormat";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, chromaFormat);
                }
                
                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetMPEGChromaFormat -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }


        /// <summary>
        /// Reads dataRate from the Mpeg child of the channel's VideoCodec. The Avci and Xdcam
        /// methods below read an attribute with the same name from their own child elements.
        /// </summary>
        public String GetMPEGDataRate(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Mpeg/@dataRate", chanIndex);                
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetMPEGDataRate -> Exception [{1}]", m_strServerName, e.ToString());              
            }
            return res;
        }

        /// <summary>
        /// Writes dataRate on the Mpeg child only. The Avci and Xdcam data rates of the same
        /// channel are not touched.
        /// </summary>
        public bool SetMPEGDataRate(int chanIndex, String dataRate)
        {
            try
            {
                String query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Mpeg", chanIndex);
                String attribute = "dataRate";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, dataRate);
                }
                
                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetMPEGDataRate -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads dataRate from the Avci child of the channel's VideoCodec element.
        /// </summary>
        public String GetAVCIDataRate(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Avci/@dataRate", chanIndex);               
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetAVCIDataRate -> Exception [{1}]", m_strServerName, e.ToString());               
            }
            return res;
        }

        /// <summary>
        /// Writes dataRate on the Avci child of the channel's VideoCodec, when that attribute
        /// exists.
        /// </summary>
        public bool SetAVCIDataRate(int chanIndex, String dataRate)
        {
            try
            {
                String query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Avci", chanIndex);
                String attribute = "dataRate";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, dataRate);
                }
                
                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetAVCIDataRate -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Reads dataRate from the Xdcam child of the channel's VideoCodec element.
        /// </summary>
        public String GetXdcamDataRate(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Xdcam/@dataRate", chanIndex);
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetXdcamDataRate -> Exception [{1}]", m_strServerName, e.ToString());
              
            }
            return res;
        }

        /// <summary>
        /// Writes dataRate on the Xdcam child of the channel's VideoCodec, when that attribute
        /// exists.
        /// </summary>
        public bool SetXdcamDataRate(int chanIndex, String dataRate)
        {
            try
            {
                String query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Xdcam", chanIndex);
                String attribute = "dataRate";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, dataRate);
                }

                return true;
            }
            catch(Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetXdcamDataRate -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Writes compressionFormat on the Avci child of the channel's VideoCodec. This is separate
        /// from the attribute of the same name that SetCompressionFormat writes on the VideoCodec
        /// element.
        /// </summary>
        public bool SetAVCICompressionFormat(int chanIndex, String compressionFormat)
        {
            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/Avci", chanIndex);
                String attribute = "compressionFormat";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, compressionFormat);
                }
                return true;

            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetAVCICompressionFormat -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Reads defaultAfd from the channel's VideoCodec element. The HD variant is kept in a
        /// separate attribute, defaultAfdHd.
        /// </summary>
        public String GetDefaultAfd(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/@defaultAfd", chanIndex);             
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetDefaultAfd -> Exception [{1}]", m_strServerName, e.ToString());               
            }
            return res;
        }

        /// <summary>
        /// Writes defaultAfd on the channel's VideoCodec element. It does not change defaultAfdHd.
        /// </summary>
        public bool SetDefaultAfd(int chanIndex, String defaultAfd)
        {
            try
            {
                String query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]", chanIndex);
                String attribute = "defaultAfd";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, defaultAfd);
                }

                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetDefaultAfd -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Reads defaultAfdHd from the same VideoCodec element that holds defaultAfd.
        /// </summary>
        public String GetDefaultAfdHd(int chanIndex)
        {
            String res = string.Empty;

            try
            {
                string query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]/@defaultAfdHd", chanIndex);             
                res = GetXmlAttributeValue(query);
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetDefaultAfdHd -> Exception [{1}]", m_strServerName, e.ToString());             
            }
            return res;
        }

        /// <summary>
        /// Writes defaultAfdHd on the channel's VideoCodec element, independently of defaultAfd.
        /// </summary>
        public bool SetDefaultAfdHd(int chanIndex, String defaultAfdHd)
        {
            try
            {

                String query = String.Format("//VideoCodec[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoCodecComponent/@id]", chanIndex);
                String attribute = "defaultAfdHd";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, defaultAfdHd);
                }

                return true;
            }
            catch(Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetDefaultAfdHd -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Reads videoOutputFormat from the VideoOutput element the channel references. This
        /// mirrors GetVideoInputFormat on the output side.
        /// </summary>
        public String GetVideoOutputFormat(int chanIndex)
        {
            String res = string.Empty;

            try
            {        
                string query = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]/@videoOutputFormat", chanIndex);
                res = GetXmlAttributeValue(query);            
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] GetVideoOutputFormat -> Exception [{1}]", m_strServerName, e.ToString());
            }
            return res;
        }

        /// <summary>
        /// Writes videoOutputFormat on the channel's VideoOutput element. It returns true even when
        /// the attribute is absent and nothing is written.
        /// </summary>
        public bool SetVideoOutputFormat(int chanIndex, String videoOutputFormat)
        {
            try
            {
                string query = String.Format("//VideoOutput[@id=//Channel[@channelIndex=\"{0}\"]/Video/VideoOutputComponent/@id]", chanIndex);
                String attribute = "videoOutputFormat";

                if (Exists(query + "/@" + attribute))
                {
                    PutXmlAttributeValue(query, attribute, videoOutputFormat);
                }

                return true;
            }
            catch (Exception e)
            {
                this.Log(LogType.Error, "[{0}] SetVideoOutputFormat -> Exception [{1}]", m_strServerName, e.ToString());
                return false;
            }
        }
    
    
    }
}
