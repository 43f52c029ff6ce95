// Plain stand-in for the agent program's COM server. It keeps links and settings in memory and
// shares nothing: no link is ever published.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace oofdagent
{
    [ComVisible(true)]
    [Guid("E1123812-FB40-4D23-9EE9-872067432086")]
    [ClassInterface(ClassInterfaceType.None)]
    public class VELTAREXAgentClass : VELTAREXAgent
    {
        private const uint STATUS_SUCCESS = 0;
        private const uint STATUS_OBJECT_NAME_NOT_FOUND = 0xC0000034;
        private const uint ERROR_NO_MORE_ITEMS = 259;
        private const uint STATUS_INITIALIZED = 2;

        private readonly List<FILEDIRECT_LINK> links = new List<FILEDIRECT_LINK>();
        private readonly Dictionary<int, string> passwords = new Dictionary<int, string>();
        private int lastLinkId;

        private string connectionServer;
        private string apiServer;
        private uint port;
        private string stunTurn;
        private int gatewayInstancePriority;
        private uint maxGatewayInstanceCount;
        private uint maxTimeBetweenGatewayProcessingInSeconds;

        public VELTAREXAgentClass()
        {
            SetDefaultSettings();
        }

        public void GetCurrentStatus(ref uint pdwStatus)
        {
            pdwStatus = STATUS_INITIALIZED;
        }

        public void GetLinkCount(out uint pdwCount)
        {
            pdwCount = (uint) links.Count;
        }

        public void GetLink(uint dwIndex, out FILEDIRECT_LINK pLink, out uint pdwStatus)
        {
            pLink = new FILEDIRECT_LINK();
            pdwStatus = ERROR_NO_MORE_ITEMS;
            if (dwIndex < links.Count)
            {
                pLink = links[(int) dwIndex];
                pdwStatus = STATUS_SUCCESS;
            }
        }

        public void AddLink(string pwszFileWithPath, string pwszDescription, uint ulExpirationDate,
                            int iMaximumDownloadCount, string pwszLinkPassword, out FILEDIRECT_LINK pLink, out uint pdwStatus)
        {
            pLink = new FILEDIRECT_LINK
            {
                iFileLinkId = ++lastLinkId,
                wszFileWithPath = pwszFileWithPath,
                wszDescription = pwszDescription,
                ulExpirationDate = ulExpirationDate,
                iMaximumDownloadCount = iMaximumDownloadCount,
            };
            links.Add(pLink);
            passwords[pLink.iFileLinkId] = pwszLinkPassword;
            pdwStatus = STATUS_SUCCESS;
        }

        public void ChangeLink(int iFileLinkId, string pwszDescription, uint ulExpirationDate,
                               int iMaximumDownloadCount, string pwszLinkPassword, out FILEDIRECT_LINK pLink, out uint pdwStatus)
        {
            ChangeLinkWithoutPassword(iFileLinkId, pwszDescription, ulExpirationDate, iMaximumDownloadCount, out pLink, out pdwStatus);
            if (pdwStatus == STATUS_SUCCESS)
                passwords[iFileLinkId] = pwszLinkPassword;
        }

        public void ChangeLinkWithoutPassword(int iFileLinkId, string pwszDescription, uint ulExpirationDate,
                                              int iMaximumDownloadCount, out FILEDIRECT_LINK pLink, out uint pdwStatus)
        {
            pLink = new FILEDIRECT_LINK();
            pdwStatus = STATUS_OBJECT_NAME_NOT_FOUND;
            var index = links.FindIndex(link => link.iFileLinkId == iFileLinkId);
            if (index < 0)
                return;

            pLink = links[index];
            pLink.wszDescription = pwszDescription;
            pLink.ulExpirationDate = ulExpirationDate;
            pLink.iMaximumDownloadCount = iMaximumDownloadCount;
            links[index] = pLink;
            pdwStatus = STATUS_SUCCESS;
        }

        public void DeleteLink(int iFileLinkId, out uint pdwStatus)
        {
            pdwStatus = links.RemoveAll(link => link.iFileLinkId == iFileLinkId) > 0
                ? STATUS_SUCCESS
                : STATUS_OBJECT_NAME_NOT_FOUND;
            passwords.Remove(iFileLinkId);
        }

        public void IsLinked(string pwszFileWithPath, out FILEDIRECT_LINK pLink, out uint pdwStatus)
        {
            var index = links.FindIndex(link => link.wszFileWithPath == pwszFileWithPath);
            pLink = index < 0 ? new FILEDIRECT_LINK() : links[index];
            pdwStatus = index < 0 ? ERROR_NO_MORE_ITEMS : STATUS_SUCCESS;
        }

        public void GetSettings(out string ppwszConnectionServer, out string ppwszApiServer, out uint pdwPort, out string ppwszStunTurn,
                                out int piGatewayInstancePriority, out uint pdwMaxGatewayInstanceCount,
                                out uint pdwMaxTimeBetweenGatewayProcessingInSeconds)
        {
            ppwszConnectionServer = connectionServer;
            ppwszApiServer = apiServer;
            pdwPort = port;
            ppwszStunTurn = stunTurn;
            piGatewayInstancePriority = gatewayInstancePriority;
            pdwMaxGatewayInstanceCount = maxGatewayInstanceCount;
            pdwMaxTimeBetweenGatewayProcessingInSeconds = maxTimeBetweenGatewayProcessingInSeconds;
        }

        public void SetSettings(string pwszConnectionServer, string pwszApiServer, uint dwPort, string pwszStunTurn,
                                int iGatewayInstancePriority, uint dwMaxGatewayInstanceCount,
                                uint dwMaxTimeBetweenGatewayProcessingInSeconds)
        {
            connectionServer = pwszConnectionServer;
            apiServer = pwszApiServer;
            port = dwPort;
            stunTurn = pwszStunTurn;
            gatewayInstancePriority = iGatewayInstancePriority;
            maxGatewayInstanceCount = dwMaxGatewayInstanceCount;
            maxTimeBetweenGatewayProcessingInSeconds = dwMaxTimeBetweenGatewayProcessingInSeconds;
        }

        public void SetDefaultSettings()
        {
            SetSettings(string.Empty, string.Empty, 0, string.Empty, 0, 0, 0);
        }
    }
}
