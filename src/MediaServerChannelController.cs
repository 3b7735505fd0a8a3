using System;
using System.Collections.Generic;

using GrassValley.Mseries.Control;
using GrassValley.Mseries.Editor;
using GrassValley.Mseries.Status;

using GrassValley.Mseries.AppServer;
using GrassValley.Mseries.ConfigMgr;
using GrassValley.Mseries.MediaMgr;
using GrassValley.Mseries.TransferQueue;
using GrassValley.Mseries.ChanStatus;
using MediaServerChannelControllerGlobals;


namespace MediaServerChannelController
{
	/// <summary>
    /// This class contains all G-Server channel control methods.
	/// </summary>
	public abstract class MediaServerChannelController
	{
        /// <summary>
        /// Public constant so that callers and subclasses compare against one spelling of this
        /// status text.
        /// </summary>
        public const String STATUS_UNKNOWN = "Unknown";
        protected string m_strServerName;

		/// <summary>
		/// Protected and empty, so only subclasses construct this class and each one supplies the
		/// connection, bin and clip behaviour through the abstract members.
		/// </summary>
		protected MediaServerChannelController()
		{
		}
		#region Application server connection
		/// <summary>
		/// This method to connect to an application server.
		/// </summary>
		/// <param name="strHostName">Application name.</param>
		/// <returns>true on successful completion, false otherwise.</returns>
		/// <remarks>Application name is the name of the V-Server instance.
		/// It is assumed that the user already knew the name of the application given out from the server</remarks>
        public abstract bool OpenConnection(string strHostName);
        /// <summary>
        /// This method to disconnect from an application server.
        /// </summary>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool CloseConnection();
        /// <summary>
        /// This method to get the name of this server.
        /// </summary>
        /// <returns>The server name string.</returns>
        public abstract string GetServerName();
        /// <summary>
        /// This method to check whether still keep connection with host server.
        /// </summary>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool IsConnected();
		#endregion

        #region Bin Methods
		/// <summary>
		/// Fills clipProp with clip properties for the given volume and bin and returns true on
		/// success. The object's concrete type is decided by the implementation, so callers must
		/// cast it before use.
		/// </summary>
		public abstract bool GetClipsProperties(string strVol, string strBin, out Object clipProp);
        /// <summary>
        /// This method gets the bin names of a volume. 
        /// </summary>
        /// <param name="saBins">An array of bin names </param>
        /// <returns>The total number of all bins in this volume.</returns>
        public abstract int GetAllBins(out List<String> saBins);
        /// <summary>
        /// This method to check if whether a bin already exists or not. 
        /// </summary>
        /// <param name="strBin">The name of the bin.</param>
        /// <returns>true on if the bin exists, false otherwise.</returns>
        public abstract bool IsBinExist(string strBin);
        /// <summary>
        /// This method creates a new bin.
        /// </summary>
        /// <param name="strBin">The name of the bin.</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool CreateBin(string strBin);
        /// <summary>
        /// This method renames a bin's name.
        /// </summary>
        /// <param name="strBin">The old name of the bin.</param>
        /// <param name="strNewBinName">The new name of the bin</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool RenameBin(string strBin, string strNewBinName);
        /// <summary>
        /// This method deletes a bin.
        /// </summary>
        /// <param name="strBin">The name of the bin.</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool DeleteBin(string strBin);
        #endregion

        #region Clip Methods
        /// <summary>
        /// This method gets all the clip names in a bin. 
        /// </summary>
        /// <param name="saClips">An array of clip names</param>
        /// <param name="strBin">The name of the bin. Null value means the general folder which is not in any bins.</param>        
        /// <returns>The total number of all clips in a bin.</returns>
        public abstract int GetAllClips(out List<String> saClips, string strBin);
        /// <summary>
        /// This method to check if whether the clip already exists or not. 
        /// </summary>
        /// <param name="strClip">The name of the clip.</param>
        /// <returns>true on if the clip exists, false otherwise.</returns>
        public abstract bool IsClipExist(string strClip);
        /// <summary>
        /// This method gets the attributes of a specified clip.
        /// </summary>
        /// <param name="lpszClip">The name of the clip.</param>
        /// <param name="stAttrib"> An out SClipAttributes structure.</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool GetClipAttributes(String lpszClip, out SClipAttributes stAttrib);

        /// <summary>
        /// This method deletes a clip. 
        /// </summary>
        /// <param name="strClip">The name of the clip.</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool DeleteClip(string strClip);
        /// <summary>
        /// This method renames a clip's name. 
        /// </summary>
        /// <param name="strClip">The old name of the clip.</param>
        /// <param name="strNewClipName">The new name of the clip.</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool RenameClip(string strClip, string strNewClipName);
        /// <summary>
        /// This method files move a clip to a new location. Source and destination files are in same drive.
        /// </summary>
        /// <param name="strClip">The name of the source clip.</param>
        /// <param name="strNewClip">The name of the new clip.</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        public abstract bool MoveClip(string strClip, string strNewClip);
        /// <summary>
        /// This method trims a clip. 
        /// </summary>
        /// <param name="strClip">The name of the clip.</param>
        /// <param name="nMarkin">The mark in point of the clip.</param>
        /// <param name="nMarkout">The mark out point of the clip.</param>
        /// <returns>true on successful completion, false otherwise.</returns>
        /// <remarks>Mark in and mark out are frame numbers.</remarks>
        public abstract bool TrimClip(string strClip, int nMarkin, int nMarkout);
        #endregion
	}
}
