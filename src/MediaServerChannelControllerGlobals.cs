using System;

namespace MediaServerChannelControllerGlobals
{
    /// <summary>
    /// Trace categories. The controller parts were written with different spellings for the same
    /// levels, so every spelling they log with is a member here.
    /// </summary>
    public enum LogType
    {
        Info, Error, Debug,
        LOG_DEBUG, LOG_DBG, LOG_ERROR, LOG_WARNING, LOG_IMPORTANT,
        LOG_TYPE_INFO, LOG_TYPE_ERROR, LOG_TYPE_ERR, LOG_TYPE_DEBUG,
        INF_1, INF_3, FATAL
    }

    /// <summary>
    /// Channel timer mode, stored on the server as its integer value.
    /// </summary>
    public enum ETimerMode
    {
        INTERNAL_TIMER
    }

    public enum ELTCTimerMode
    {
        LTC_INTERNAL,
        ANC_LTC
    }

    /// <summary>
    /// Starts at 1, so the default of a new SClipAttributes is no known compression.
    /// </summary>
    public enum EVideoCompression
    {
        VC_MPEG = 1, VC_DV25, VC_DV50, VC_JPEG, VC_MPEGHD
    }

    /// <summary>
    /// Starts at 1, so the default of a new SClipAttributes is no known format.
    /// </summary>
    public enum EVideoFormat
    {
        VF_PAL = 1, VF_NTSC
    }

    public struct SClipAttributes
    {
        public string strClip;
        public int nMovieSize;
        public int nDuration;
        public int nMarkin;
        public int nMarkout;
        public TC tcStart;
        public TC tcEnd;
        public DateTime dtCreated;
        public DateTime dtModified;
        public uint uVideoTracks;
        public uint uAudioTracks;
        public EVideoCompression eCompression;
        public EVideoFormat eFormat;
        public bool bUnderConstruction;
    }

    /// <summary>
    /// A timecode held as the server's packed BCD mask, one byte each for hh, mm, ss and ff.
    /// </summary>
    public class TC
    {
        private uint m_uMask;

        public TC(int nMask)
        {
            m_uMask = (uint)nMask;
        }

        public void AssignTC(uint uMask)
        {
            m_uMask = uMask;
        }

        /// <summary>
        /// Parses "hh:mm:ss:ff"; anything else throws FormatException.
        /// </summary>
        public void Assign(string strTC)
        {
            string[] saParts = strTC.Split(':');
            if (saParts.Length != 4)
                throw new FormatException("Timecode must be hh:mm:ss:ff [" + strTC + "]");

            uint uMask = 0;
            foreach (string strPart in saParts)
            {
                int n = int.Parse(strPart);
                if (n < 0 || n > 99)
                    throw new FormatException("Timecode field out of range [" + strTC + "]");
                uMask = (uMask << 8) | (uint)((n / 10) << 4 | (n % 10));
            }
            m_uMask = uMask;
        }

        public override string ToString()
        {
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}", m_uMask >> 24, (m_uMask >> 16) & 0xFF, (m_uMask >> 8) & 0xFF, m_uMask & 0xFF);
        }
    }
}
