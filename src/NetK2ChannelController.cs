/*
 * Connects to a media server through the GrassValley Mseries app server manager proxy, builds an
 * app server, a media manager and a transfer queue from it, and uses the media manager to list,
 * check, create, rename and delete bins and to list clips. OpenConnection must run first: it
 * starts with CloseConnection, sets host and credentials and connects under AppServerMgrProxyLock,
 * then creates the interfaces in that order, calling CloseConnection when an interface comes back
 * null or an exception escapes. CloseConnection disconnects the proxy, disposes the interfaces in
 * reverse order and nulls the fields. IsConnected combines an ICMP ping, the proxy's system status
 * and its app server count. Bin listing pages results and walks sub-bins level by level, and clip
 * listing prefixes each asset name with volume and bin.
 */
using MediaServerChannelController;
using System;
using System.Collections.Generic;

namespace MediaServerChannelController
{
    /// <summary>
    /// .NET Remoting based control interface to a K2 media server and clips
    /// </summary>
    public partial class NetK2ChannelController : MediaServerChannelController
    {
        /// <summary>
        /// This reports the transfer status
        /// </summary>
        private const int TRANSFER_STATUS_PENDING = 0;
        private const int TRANSFER_STATUS_TRANSFERING = 1;
        private const int TRANSFER_STATUS_DONE = 2;
        private const int TRANSFER_STATUS_ERROR = 3;
        private const int TRANSFER_STATUS_ABORTED = 4;
        public const string DEFAULT_VOLUME = "V:";
        public const string DEFAULT_BIN = "default";
        public const int NUM_PER_POLL = 128;		// how many result to display per get result call
        public const int WAIT_STATUS_POLL = 200;		// wait 200 ms for result status
        public const int WAIT_STATUS_TIMEOUT = 10000;	// wait 10000 ms for timeout xfr
        #region Instance Variables

        private GrassValley.Mseries.AppServer.AppServerMgrProxy m_appServerMgrProxy = null;	// app server manager interface
        private GrassValley.Mseries.AppServer.IAppServer m_appServer = null;	// app server interface
        private GrassValley.Mseries.MediaMgr.IMediaMgr m_mediaMgr = null;	// media manager interface
        private GrassValley.Mseries.TransferQueue.IXfrQueue m_xfrQueue = null; 	// file transfer manager interface	
        /// <summary>
        /// Guards m_appServerMgrProxy while it is created, connected, disconnected and cleared, so
        /// one thread's connect and another thread's teardown of the same proxy run one after the
        /// other.
        /// </summary>
        private object AppServerMgrProxyLock = new object();
        private string m_strAppName = String.Empty;			// app name
        private string m_strUserName = String.Empty;			// user name
        private string m_strPassword = String.Empty;			// password
        private string m_strDomain = String.Empty;				// optional user domain
        private string m_strSuiteName = String.Empty;			// suite name
        /// <summary>
        /// Reset to false whenever OpenConnection creates a media manager and whenever
        /// CloseConnection disposes one, so a new connection never inherits the suspended state of
        /// an old one.
        /// </summary>
        private bool isMediaMgrSuspended = false;               // is media mgr suspended
        /// <summary>
        /// Overwritten with the result of every IsConnected call, so it holds the outcome of the
        /// latest health check.
        /// </summary>
        private bool isPreviouslyConnected = false;             // is previously connected

        private System.Version ver8 = new System.Version("8.0.2.1620");
        private System.Version ver7 = new System.Version("7.4.2.1625");
        private System.Version ver8Above = new System.Version("8.0.0.0000");
        #endregion  Instance Variables

        /// <summary>
        /// .net remoting based controlller
        /// </summary>
        public NetK2ChannelController(string strAppName, string strSuiteName)
            : this(strAppName, strSuiteName, "administrator", "<password>", "")
        {
        }
        /// <summary>
        /// Delegates to the full constructor with an empty domain.
        /// </summary>
        public NetK2ChannelController(string strAppName, string strSuiteName, string username, string password)
            : this(strAppName, strSuiteName, username, password, "")
        {
        }
        /// <summary>
        /// Only stores the settings; nothing touches the network until OpenConnection. The user
        /// name, password and domain go to SetUserCredentials, the suite name goes to
        /// CreateAppServer, and the app name goes to CreateAppServer, CreateMediaMgr,
        /// CreateXfrQueue and the controller pool.
        /// </summary>
        public NetK2ChannelController(string strAppName, string strSuiteName, string strUserName, string strPassword, string strDomain)
        {
            this.m_strAppName = strAppName;
            this.m_strUserName = strUserName;
            this.m_strPassword = strPassword;
            this.m_strDomain = strDomain;
            this.m_strSuiteName = strSuiteName;
        }

        /// <summary>
        /// Open a connection to a media server
        /// </summary>
        /// <param name="strHostName">the ip address or network name of the server</param>
        /// <returns>true if success</returns>
        public override bool OpenConnection(string strHostName)
        {
            // close the connection if already open
            this.CloseConnection();

            // no server given can't connect
            if (strHostName == String.Empty)
                return false;

            // set the server name
            this.m_strServerName = strHostName;
            // Any exception thrown from here on, apart from one thrown while creating the transfer
            // queue, is caught at the bottom, which tears the connection down through
            // CloseConnection and returns false.
            try
            {
                // The lock covers only proxy creation, credentials and Connect; the interfaces
                // created after it come from whichever proxy the field holds at that point.
                lock (AppServerMgrProxyLock)
                {
                    // A fresh proxy is built on every open, since the CloseConnection call at the
                    // top of this method has already nulled the previous one.
                    this.m_appServerMgrProxy = new GrassValley.Mseries.AppServer.AppServerMgrProxy();

                    // create the app server manager
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre SetHost", this.m_strServerName);
                    this.m_appServerMgrProxy.SetHost(this.m_strServerName);
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post SetHost", this.m_strServerName);

                    // set user credentials
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre SetUserCredentials [{1}][{2}][{3}]", this.m_strServerName, this.m_strUserName, "****", this.m_strDomain);
                    // The real password goes to the proxy while the log lines around this call
                    // print "****" in its place.
                    this.m_appServerMgrProxy.SetUserCredentials(this.m_strUserName, this.m_strPassword, this.m_strDomain, false);
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post SetUserCredentials [{1}][{2}][{3}]", this.m_strServerName, this.m_strUserName, "****", this.m_strDomain);

                    // connect
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre Connect", this.m_strServerName);
                    // Connect reports failure through its return value rather than an exception,
                    // so it is checked explicitly below.
                    bool bConnected = this.m_appServerMgrProxy.Connect();
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post Connect", this.m_strServerName);
                    // On a refused connection the server name is cleared so later Ping calls see
                    // an empty name and report offline.
                    if (bConnected == false)
                    {
                        this.m_strServerName = String.Empty;
                        return false;
                    }

                }
                // create the application server interface
                bool bCreated = false;
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CreateAppServer [{1}][{2}]", this.m_strServerName, this.m_strSuiteName, this.m_strAppName);
                // The bCreated out value is only logged; success is judged by whether a non-null
                // app server interface comes back.
                this.m_appServer = this.m_appServerMgrProxy.CreateAppServer(this.m_strSuiteName, this.m_strAppName, out bCreated);
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CreateAppServer [{1}][{2}][{3}]", this.m_strServerName, this.m_strSuiteName, this.m_strAppName, bCreated);
                // Without an app server none of the later interfaces can be created, so everything
                // opened so far is released and the open fails.
                if (this.m_appServer == null)
                {
                    this.CloseConnection();
                    this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] CreateAppServer failed", this.m_strServerName);
                    return false;
                }

                // create the media manager interface
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CreateMediaMgr [{1}]", this.m_strServerName, this.m_strAppName);
                // The media manager is required, because every bin and clip method fails when it
                // cannot obtain one.
                this.m_mediaMgr = this.m_appServer.CreateMediaMgr(this.m_strAppName);
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CreateMediaMgr [{1}]", this.m_strServerName, this.m_strAppName);
                isMediaMgrSuspended = false;
                if (this.m_mediaMgr == null)
                {
                    this.CloseConnection();
                    this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] CreateMediaMgr failed", this.m_strServerName);
                    return false;
                }

                // the file transfer interface is optional
                try
                {
                    // Exceptions thrown while creating the transfer queue are caught and discarded
                    // below, so the connection still succeeds without it; a null return, by
                    // contrast, closes everything and fails the open.
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CreateXfrQueue [{1}]", this.m_strServerName, this.m_strAppName);
                    this.m_xfrQueue = this.m_appServer.CreateXfrQueue(this.m_strAppName);
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CreateXfrQueue [{1}]", this.m_strServerName, this.m_strAppName);
                    if (this.m_xfrQueue == null)
                    {
                        this.CloseConnection();
                        this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] CreateXfrQueue failed", this.m_strServerName);
                        return false;
                    }
                }
                catch
                {
                }
                

                // add it to the object pool
                ControllerPool.Instance.AssignServer(m_strAppName, m_appServerMgrProxy);
            }
            catch (Exception e)
            {
                this.CloseConnection();
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] OpenConnection -> Exception [{1}]", this.m_strServerName, e.ToString());
                return false;
            }

            // Reached only after the proxy connected, the app server and media manager were
            // created and the server was assigned to the controller pool.
            return true;
        }
        /// <summary>
        /// Close the connection to a media server
        /// </summary>
        /// <returns>true if success</returns>
        public override bool CloseConnection()
        {
            // Stays false when no proxy exists, so closing an unopened controller, as
            // OpenConnection does first, reports false; OpenConnection ignores that result.
            bool returnClose = false;
            try
            {
                // The controller pool is cleaned before any interface is closed or disposed.
                ControllerPool.Instance.CleanChannel(IsDisposable);

                // The app server's own connection is closed before the proxy disconnects.
                GrassValley.Mseries.AppServer.IAppServer iAppServer = GetAppServerInterface();
                if (iAppServer != null)
                {
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CloseConnection", this.m_strServerName);
                    iAppServer.CloseConnection();
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CloseConnection", this.m_strServerName);
                }

                // Disconnect runs under the same lock that OpenConnection holds while connecting,
                // so it cannot overlap a connect on this proxy.
                lock (AppServerMgrProxyLock)
                {
                    
                    // disconnect the app server manager if needed
                    if (this.m_appServerMgrProxy != null)
                    {
                        this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre Disconnect", this.m_strServerName);
                        // Its result becomes the return value of this method.
                        returnClose = this.m_appServerMgrProxy.Disconnect();
                        this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post Disconnect", this.m_strServerName);
                        // The server name is cleared only on a successful disconnect; after a
                        // failed one it keeps its value, which Ping and the log lines keep using.
                        if (returnClose)
                            this.m_strServerName = String.Empty;
                    }

                }
                // close the file transfer if needed
                if (this.m_xfrQueue != null)
                {
                    // The interfaces are disposed in the reverse of their creation order: transfer
                    // queue, then media manager, then app server, then the proxy reference.
                    this.m_xfrQueue.Dispose();
                    this.m_xfrQueue = null;
                }

                // close the media manager if needed
                if (this.m_mediaMgr != null)
                {
                    // Reset before disposing so the flag never describes a media manager that no
                    // longer exists.
                    isMediaMgrSuspended = false;
                    this.m_mediaMgr.Dispose();
                    this.m_mediaMgr = null;
                }

                // close the app server if needed
                if (this.m_appServer != null)
                {
                    // Disposed after the media manager and transfer queue because both were
                    // created from it.
                    this.m_appServer.Dispose();
                    this.m_appServer = null;
                }

                // close the app server manager if needed
                lock (AppServerMgrProxyLock)
                {
                    // Nulled under the lock so OpenConnection, which builds a new proxy under the
                    // same lock, sees either the old proxy or none.
                    this.m_appServerMgrProxy = null;
                }
            }
            catch (Exception e)
            {
                // An exception here leaves any interfaces not yet released in their fields, and
                // the method returns false.
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] CloseConnection -> Exception [{1}]", this.m_strServerName, e.ToString());
                return false;
            }

            // True only when a proxy existed and its Disconnect succeeded.
            return returnClose;//Returning the CloseConnection value
        }

        public override string GetServerName()
        {
            return this.m_strServerName;
        }

        /// <summary>
        /// Check if the media server connection is still alive
        /// </summary>
        /// <returns></returns>
        public override bool IsConnected()
        {
            // Starts true, but every path through the try either recomputes it or an exception
            // sets it to false.
            bool isItConnected = true;
            try
            {
                // Short-circuits: when the ping fails, the status check is not called. A
                // channel-level error from the status check also counts as disconnected.
                isItConnected = Ping() && !EncounterChannelessConnectionError();
                if (isItConnected)
                {
                    GrassValley.Mseries.AppServer.AppServerMgrProxy pmgr = GetAppServerMgrProxy();
                    if (pmgr != null)
                    {
                        // A connected proxy with zero app servers still counts as disconnected,
                        // for example after the app server was closed.
                        int nServers = pmgr.AppServerCount;
                        isItConnected = nServers > 0;
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] IsConnected -> RemotingException [{1}]", this.m_strServerName, e.ToString());
                isItConnected = false;
            }
            catch (Exception e)
            {
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] IsConnected -> Exception [{1}]", this.m_strServerName, e.ToString());
                isItConnected = false;
            }

            // Recorded on every path, including the exception paths, after the checks have run.
            isPreviouslyConnected = isItConnected;
            return isItConnected;

        }

        /// <summary>
        /// Returns false without sending anything when no server name is set, which is the state
        /// after a refused connect or a successful close.
        /// </summary>
        private bool Ping()
        {
            bool isOnline = false;
            if (!string.IsNullOrEmpty(m_strServerName))
            {
                using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                {
                    // Waits up to 1000 ms for the reply. Ping.Send throws for names it cannot
                    // resolve, and the caller's catch turns that into disconnected.
                    System.Net.NetworkInformation.PingReply reply = ping.Send(m_strServerName, 1000);
                    isOnline = reply.Status == System.Net.NetworkInformation.IPStatus.Success;
                    if (!isOnline)
                    {
                        Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] Ping -> Reply: [{1}]", m_strServerName, reply.Status);
                    }
                }
            }
            return isOnline;
        }

        /// <summary>
        /// Returns true, meaning an error, unless a proxy exists, reports itself connected and
        /// returns an operational system status. Only RemotingException is caught here; other
        /// exceptions propagate, and IsConnected turns them into false.
        /// </summary>
        public bool EncounterChannelessConnectionError()
        {
            bool encounterError = true;
            try
            {
                GrassValley.Mseries.AppServer.AppServerMgrProxy pmgr = GetAppServerMgrProxy();
                if (pmgr != null)
                {
                    // A disconnected proxy leaves encounterError at its initial true.
                    bool isConnected = pmgr.IsConnected();
                    if (isConnected)
                    {
                        string status;
                        GrassValley.Mseries.Status.BootStage eStage;
                        GrassValley.Mseries.Status.BootCode eBootCode;
                        // The status text is lowercased and trimmed before the comparison below,
                        // so " Normal " and "NORMAL" both match "normal".
                        pmgr.GetSystemStatus(out status, out eStage, out eBootCode);
                        bool isMachineOperational = status.ToLower().Trim() == "normal" && (int)eStage == NUM_PER_POLL && eBootCode == GrassValley.Mseries.Status.BootCode.Ok;
                        // isConnected is always true at this point, so this is true exactly when
                        // the machine is not operational by the status, boot stage and boot code
                        // checks.
                        encounterError = isConnected != isMachineOperational;
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                // A remoting failure while querying status means the channel itself is broken, so
                // it is reported as an error.
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] EncounterChannelessConnectionError -> RemotingException [{1}]", this.m_strServerName, e.ToString());
                encounterError = true;
            }

            return encounterError;
        }
        #region Bin Operations

        /// <summary>
        /// Get all available bins on a media server
        /// </summary>
        /// <param name="saBins">List of all bins returned</param>
        /// <returns>number of bins</returns>
        public override int GetAllBins(out List<string> saBins)
        {
            // Assigned before any early return, so callers get an empty list rather than null on
            // every failure path.
            saBins = new List<string>();

            // get the media manager volume/current bin
            string volume, currbin;
            // The volume from the media manager is the root whose top-level bins are enumerated.
            if (GetCurrentVolumeBin(out volume, out currbin) == false)
                return -1;

            // create a list of query options
            int hEnumBins = 0;
            GrassValley.Mseries.MediaMgr.IMediaMgr im = null;
            try
            {
                // A null media manager, as after CloseConnection, makes the call fail with -1.
                im = this.GetMediaMgrInterface();
                if (im == null)
                    return -1;

                // create a storage for the bin list
                int numResults = 0;	// total number of all available results

                // enumerate the bins
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                // Returns a result handle and sets numResults to the total count; the names are
                // then fetched page by page through the handle.
                hEnumBins = im.EnumerateBins(volume, ref numResults);
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);

                // create temporary working storage
                if (numResults > 0)
                {
                    // Paging example with 300 bins: the first fetch returns 128 and startNum
                    // becomes 128, the second returns 128 and startNum becomes 256, the third
                    // returns 44 and the loop stops because fewer than NUM_PER_POLL arrived. With
                    // exactly 256 bins, a third fetch returns 0 and ends the loop.
                    int startNum = 0;	// current result offset
                    int numReceived = 0;	// total number of results received for this query
                    do
                    {
                        object objValues = null;	// temporary storage
                        this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre GetResultProperty EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                        // Fetches only the "name" property of up to NUM_PER_POLL results starting
                        // at offset startNum; the values come back as an object array of strings.
                        im.GetResultProperty(hEnumBins, "name", startNum, NUM_PER_POLL, out numReceived, out objValues);
                        this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post GetResultProperty EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                        object[] objBins = (object[])objValues;//temporary storage converted into object
                        foreach (object objBin in objBins)
                            saBins.Add((string)objBin);//converting object into string 

                        // increment start to indicate we've got these results 
                        startNum += numReceived;

                    } while (numReceived > 0 && numReceived == NUM_PER_POLL);
                }

                // got bins, close the enumerate
                if (hEnumBins > 0)
                {
                    // The handle is released before sub-bins are walked, since each GetAllSubBins
                    // call opens its own enumeration.
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CloseResults EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                    im.CloseResults(hEnumBins);
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CloseResults EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                }

                // get all subbins
                List<string> newBins = saBins;
                // Walks the bin tree breadth first. Each pass asks for the sub-bins of only the
                // bins found in the previous pass, appends them to saBins and repeats until a pass
                // finds none. Example: bins A and B; A has A1 and A1 has A1x. Pass one adds A1,
                // pass two adds A1x, pass three finds nothing and stops.
                do
                {
                    
                    //  Get subbins from the bins just retrieved.
                    List<string> currentSubBins = new List<string>();
                    // On the first pass newBins is the same list as saBins. The AddRange after
                    // this loop must stay outside it, because changing a List while a foreach is
                    // enumerating it throws InvalidOperationException.
                    foreach (string binName in newBins)
                    {
                        List<string> subBins;
                        // The return value is ignored; on failure subBins is still an empty list,
                        // so that bin contributes no sub-bins and the walk continues.
                        GetAllSubBins(binName, out subBins);
                        currentSubBins.AddRange(subBins);
                    }

                    // add new subbins to main list
                    saBins.AddRange(currentSubBins);

                    // continue with the new subbins until no more are found
                    newBins = currentSubBins;
                }
                while (newBins.Count > 0);
                
                // The count covers the top-level bins plus every sub-bin found at any depth.
                return saBins.Count;
            }
            catch (Exception e)
            {
                // The handle is positive only when enumeration began, so the results are closed
                // only if they were opened.
                if (hEnumBins > 0)
                {
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CloseResults\t{1}", this.m_strServerName, System.Environment.TickCount);
                    im.CloseResults(hEnumBins);
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CloseResults\t{1}", this.m_strServerName, System.Environment.TickCount);
                }
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] GetAllBins -> Exception [{1}]", this.m_strServerName, e.ToString());
                return -1;
            }

         }
        /// <summary>
        ///  Get all subbins provided bin name (full path)
        /// </summary>
        /// <param name="binname">Full bin path.  You can get the full path of the bin using GetBinFullURI(binname)</param>
        /// <param name="subBins">List of full bins return. </param>
        /// <returns>number of bins</returns>
        public int GetAllSubBins(string binname, out List<string> subBins)
        {
            // Assigned first, so every return, including -1, hands back an empty list rather than
            // null; GetAllBins relies on this when it calls AddRange.
            subBins = new List<string>();

            // get the media manager volume/current bin
            string volume, currbin;
            if (GetCurrentVolumeBin(out volume, out currbin) == false)
                return -1;

            int hEnumBins = 0;
            GrassValley.Mseries.MediaMgr.IMediaMgr im = null;
            try
            {
                im = this.GetMediaMgrInterface();
                if (im == null)
                    return -1;

                // create a storage for the bin list
                int numResults = 0;	// total number of all available results

                // enumerate the bins
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                // Enumerates the direct children of one bin by joining the volume and the bin name
                // with "/"; only one level is returned, and GetAllBins supplies the recursion.
                hEnumBins = im.EnumerateBins(volume + "/" + binname, ref numResults);
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);

                // create temporary working storage
                if (numResults > 0)
                {
                    int startNum = 0;	// current result offset
                    int numReceived = 0;	// total number of results received for this query
                    do
                    {
                        object objValues = null;	// temporary storage
                        this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre GetResultProperty EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                        // Same paging as GetAllBins: NUM_PER_POLL names per fetch, continuing
                        // until a fetch returns fewer than that.
                        im.GetResultProperty(hEnumBins, "name", startNum, NUM_PER_POLL, out numReceived, out objValues);
                        this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post GetResultProperty EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                        object[] objBins = (object[])objValues;
                        foreach (object objBin in objBins)
                            subBins.Add((string)objBin);

                        // increment start to indicate we've got these results 
                        startNum += numReceived;

                    } while (numReceived > 0 && numReceived == NUM_PER_POLL);
                }

                // got bins, close the enumerate
                if (hEnumBins > 0)
                {
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CloseResults EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                    im.CloseResults(hEnumBins);
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CloseResults EnumerateBins\t{1}", this.m_strServerName, System.Environment.TickCount);
                }
                // The count of direct sub-bins only, not of deeper levels.
                return subBins.Count;
            }
            catch (Exception e)
            {
                // Releases the server-side result set when the failure happened after enumeration
                // began.
                if (hEnumBins > 0)
                {
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CloseResults\t{1}", this.m_strServerName, System.Environment.TickCount);
                    im.CloseResults(hEnumBins);
                    this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CloseResults\t{1}", this.m_strServerName, System.Environment.TickCount);
                }
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] GetAllSubBins -> Exception [{1}]", this.m_strServerName, e.ToString());
                return -1;
            }
        }
        /// <summary>
        /// Check of bin exists using the URI syntax
        /// </summary>
        /// <param name="strBin">The full bin URI of the bin we want to check for</param>
        /// <returns>true if bin exist</returns>
        public override bool IsBinExist(string strBin)
        {
            GrassValley.Mseries.MediaMgr.IMediaMgr im = null;
            try
            {
                im = this.GetMediaMgrInterface();
                if (im == null)
                    return false;

                // find the bin
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre BinExists [{1}]\t{2}", this.m_strServerName, strBin, System.Environment.TickCount);
                // The given name goes through GetBinURI before the existence check. Any exception,
                // including a missing media manager interface, makes the answer false.
                bool retval = im.BinExists(GetBinURI(strBin));
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post BinExists [{1}]\t{2}", this.m_strServerName, strBin, System.Environment.TickCount);
                return retval;
            }
            catch (Exception e)
            {
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] IsBinExist [{1}] -> Exception [{2}]", this.m_strServerName, strBin, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Create a new media bin using a bin name
        /// </summary>
        /// <param name="strBin">The new name of the bin</param>
        /// <returns>true if bin was created</returns>
        public override bool CreateBin(string strBin)
        {
            // get the media manager volume/current bin
            string strVolume, strCurBin;
            // The bin is created under the media manager's current volume; the current bin is not
            // used.
            if (this.GetCurrentVolumeBin(out strVolume, out strCurBin) == false)
                return false;

            GrassValley.Mseries.MediaMgr.IMediaMgr im = null;
            try
            {
                im = this.GetMediaMgrInterface();
                if (im == null)
                    return false;

                // create the bin
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre CreateBin [{1}]\t{2}", this.m_strServerName, strBin, System.Environment.TickCount);
                // Any server-side rejection, such as an existing name, arrives as an exception and
                // turns into false.
                im.CreateBin(strVolume, strBin);
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post CreateBin [{1}]\t{2}", this.m_strServerName, strBin, System.Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] CreateBin [{1}] -> Exception [{2}]", this.m_strServerName, strBin, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Rename a  bin
        /// </summary>
        /// <param name="strBin">Full bin URI that needs a new name</param>
        /// <param name="strNewBinName">Just the new bin name</param>
        /// <returns>true if success</returns>
        public override bool RenameBin(string strBin, string strNewBinName)
        {
            // Checked first so renaming a missing bin returns false without calling the server.
            if (IsBinExist(strBin) == false)
                return false;

            GrassValley.Mseries.MediaMgr.IMediaMgr im = null;
            try
            {
                im = this.GetMediaMgrInterface();
                if (im == null)
                    return false;

                // rename the bin
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre RenameBin [{1}][{2}]\t{3}", this.m_strServerName, strBin, strNewBinName, System.Environment.TickCount);
                // The bin name goes through GetBinFullURI before the rename, while the new name is
                // passed as given.
                im.RenameBin(GetBinFullURI(strBin), strNewBinName);
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post RenameBin [{1}][{2}]\t{3}", this.m_strServerName, strBin, strNewBinName, System.Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] RenameBin [{1}][{2}] -> Exception [{3}]", this.m_strServerName, strBin, strNewBinName, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Delete a media bin on the media server.
        /// </summary>
        /// <param name="strBin">The full bin URI</param>
        /// <returns>true if success</returns>
        public override bool DeleteBin(string strBin)
        {
            // the bin must exist
            if (IsBinExist(strBin) == false)
                return false;

            // get the media manager volume/current bin
            string strVolume, strCurBin;
            // The volume is needed because DeleteBin takes the volume and the bin name separately.
            if (this.GetCurrentVolumeBin(out strVolume, out strCurBin) == false)
                return false;

            GrassValley.Mseries.MediaMgr.IMediaMgr im = null;
            try
            {
                im = this.GetMediaMgrInterface();
                if (im == null)
                    return false;

                // now delete it
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Pre DeleteBin [{1}]\t{2}", this.m_strServerName, strBin, System.Environment.TickCount);
                // Only true after the server call returns without an exception.
                im.DeleteBin(strVolume, strBin);
                this.Log(MediaServerChannelControllerGlobals.LogType.Info, "[{0}] Post DeleteBin [{1}]\t{2}", this.m_strServerName, strBin, System.Environment.TickCount);
                return true;
            }
            catch (Exception e)
            {
                this.Log(MediaServerChannelControllerGlobals.LogType.Error, "[{0}] DeleteBin [{1}] -> Exception [{2}]", this.m_strServerName, strBin, e.ToString());
                return false;
            }
        }
        #endregion Bin Operations

        #region Clip Operations

        /// <summary>
        /// Return all clips on the media server
        /// </summary>
        /// <param name="saClips">list of media clips</param>
        /// <param name="strBin">optional full bin URI</param>
        /// <returns>number of clips</returns>
        public override int GetAllClips(out List<string> saClips, string strBin)
        {
            // clear all args
            saClips = new List<string>();
            // get the media manager volume/current bin
            string volume, currbin;
            // The volume is fetched once and used both to list assets and to prefix every returned
            // clip path.
            if (GetCurrentVolumeBin(out volume, out currbin) == false)
                return -1;

            // if no bin name given get all bins
            if (strBin == null || strBin == String.Empty)
            {
                List<string> saBins;
                // Listing every clip means walking every bin, sub-bins included, so one failed bin
                // listing fails the whole call.
                if (GetAllBins(out saBins) == -1)
                    return -1;

                // add all bins into the clip list
                for (int n = 0; n < saBins.Count; n++)
                {
                    // The strBin parameter is reused as the loop variable for the bin currently
                    // being listed.
                    strBin = saBins[n];

                    List<string> saBinClips;
                    // If any bin fails, the method returns -1 and saClips keeps the clips gathered
                    // from earlier bins.
                    if (GetAssets(volume, strBin, out saBinClips) == -1)
                        return -1;

                    int numAdded = saBinClips.Count;
                    int numSoFar = saClips.Count;
                    // Capacity grows to the exact size needed for this bin's clips. It can never
                    // drop below Count, because numSoFar already equals Count, and a value below
                    // Count would throw ArgumentOutOfRangeException.
                    saClips.Capacity = numSoFar + numAdded;
                    for (int i = 0; i < numAdded; i++)
                    {
                        // Builds volume/bin/clip; for example volume "V:", bin "default" and asset
                        // "c1" give "V:/default/c1".
                        string clip = volume + "/" + strBin + "/" + saBinClips[i];
                        saClips.Add(clip);
                    }
                }
            }
            else
            {
                // A given bin is listed on its own, without visiting its sub-bins.
                List<string> saBinClips;
                if (GetAssets(volume, strBin, out saBinClips) == -1)
                    return -1;

                int numAdded = saBinClips.Count;
                // saClips is still empty here, so setting Capacity to numAdded never falls below
                // Count.
                saClips.Capacity = numAdded;
                for (int i = 0; i < numAdded; i++)
                {
                    string clip = volume + "/" + strBin + "/" + saBinClips[i];
                    saClips.Add(clip);
                }
            }

            // The count matches the list length on the success paths of both branches.
            return saClips.Count;
        }
        #endregion Clips Operations
    }

}
