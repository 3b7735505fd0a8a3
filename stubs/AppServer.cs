// Stand-in for the media server's SDK: the connection side. Declares only the members that the
// library calls and answers them from the in-memory server in Server.cs, on this machine only.
using System;
using GrassValley.Mseries.ChanStatus;
using GrassValley.Mseries.ConfigMgr;
using GrassValley.Mseries.Control;
using GrassValley.Mseries.MediaMgr;
using GrassValley.Mseries.Status;
using GrassValley.Mseries.TransferQueue;
using MediaServerStandIn;

namespace GrassValley.Mseries.Status
{
    public enum BootStage { Running = 128 }

    public enum BootCode { Ok }
}

namespace GrassValley.Mseries.AppServer
{
    public enum IdComp { software, video }

    public interface IAppServer
    {
        bool IsSuspended { get; }
        void CloseConnection();
        void Dispose();
        IMediaMgr CreateMediaMgr(string appName);
        IXfrQueue CreateXfrQueue(string appName);
        IConfigMgr CreateConfigMgr(string appName);
        IChanStatus CreateChanStatus(string appName, int chanIndex);
    }

    public class AppServerMgrProxy
    {
        private string m_strHost;
        private int m_nGeneration = -1;  // the server generation connected to; -1 when not connected
        internal int m_nAppServers;
        /// <summary>Kept as given: sign-in is not played, any user is accepted.</summary>
        internal string UserName, Password, Domain;

        public void SetHost(string host)
        {
            m_strHost = host;
        }

        public void SetUserCredentials(string userName, string password, string domain, bool persist)
        {
            UserName = userName;
            Password = password;
            Domain = domain;
        }

        /// <summary>Succeeds only for this machine.</summary>
        public bool Connect()
        {
            if (!Server.IsThisMachine(m_strHost))
                return false;
            m_nGeneration = Server.Generation;
            return true;
        }

        public bool Disconnect()
        {
            bool wasConnected = IsConnected();
            m_nGeneration = -1;
            return wasConnected;
        }

        public bool IsConnected()
        {
            return m_nGeneration == Server.Generation;
        }

        /// <summary>App servers of this proxy not yet closed or disposed.</summary>
        public int AppServerCount
        {
            get { return m_nAppServers; }
        }

        public IAppServer CreateAppServer(string suiteName, string appName, out bool created)
        {
            if (!IsConnected())
                throw new InvalidOperationException("Not connected to [" + m_strHost + "]");
            m_nAppServers++;
            created = true;
            return new AppServerConnection(this, m_strHost);
        }

        public void GetSystemStatus(out string status, out BootStage stage, out BootCode code)
        {
            status = "Normal";
            stage = BootStage.Running;
            code = BootCode.Ok;
        }

        public void GetMSeriesIdInfo(IdComp component, out string info)
        {
            info = component == IdComp.software ? Server.SoftwareVersion : Server.BoardInfo;
        }

        public void SystemRestart()
        {
            Server.Restart();
        }

        /// <summary>The channel's controller, which takes the channel for this proxy; null for a channel the
        /// configuration lacks.</summary>
        public ISimpleController GetController(int chanIndex)
        {
            if (!IsConnected())
                throw new InvalidOperationException("Not connected to [" + m_strHost + "]");
            Channel channel = Server.FindChannel(chanIndex);
            if (channel == null)
                return null;
            channel.Owner = this;
            return new ChannelController(channel, this);
        }
    }
}

namespace MediaServerStandIn
{
    internal class AppServerConnection : GrassValley.Mseries.AppServer.IAppServer
    {
        private GrassValley.Mseries.AppServer.AppServerMgrProxy m_proxy;
        private string m_strHost;
        private bool m_bClosed;

        public AppServerConnection(GrassValley.Mseries.AppServer.AppServerMgrProxy proxy, string host)
        {
            m_proxy = proxy;
            m_strHost = host;
        }

        public bool IsSuspended
        {
            get { return false; }
        }

        public void CloseConnection()
        {
            if (!m_bClosed)
                m_proxy.m_nAppServers--;
            m_bClosed = true;
        }

        public void Dispose()
        {
            CloseConnection();
        }

        public IMediaMgr CreateMediaMgr(string appName)
        {
            return new MediaManager(m_strHost);
        }

        public IXfrQueue CreateXfrQueue(string appName)
        {
            return new TransferQueue();
        }

        public IConfigMgr CreateConfigMgr(string appName)
        {
            return new ConfigManager();
        }

        public IChanStatus CreateChanStatus(string appName, int chanIndex)
        {
            return new ChannelStatus(Server.RequireChannel(chanIndex));
        }
    }
}
