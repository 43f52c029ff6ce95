// Stand-in for the agent's COM interface, as the engine calls it. The real interop types come
// with the agent program, which is not part of this project.
namespace oofdagent
{
    public interface VELTAREXAgent
    {
        void GetCurrentStatus(ref uint pdwStatus);
        void GetLinkCount(out uint pdwCount);
        void GetLink(uint dwIndex, out FILEDIRECT_LINK pLink, out uint pdwStatus);
        void AddLink(string pwszFileWithPath, string pwszDescription, uint ulExpirationDate,
                     int iMaximumDownloadCount, string pwszLinkPassword, out FILEDIRECT_LINK pLink, out uint pdwStatus);
        void ChangeLink(int iFileLinkId, string pwszDescription, uint ulExpirationDate,
                        int iMaximumDownloadCount, string pwszLinkPassword, out FILEDIRECT_LINK pLink, out uint pdwStatus);
        void ChangeLinkWithoutPassword(int iFileLinkId, string pwszDescription, uint ulExpirationDate,
                                       int iMaximumDownloadCount, out FILEDIRECT_LINK pLink, out uint pdwStatus);
        void DeleteLink(int iFileLinkId, out uint pdwStatus);
        void IsLinked(string pwszFileWithPath, out FILEDIRECT_LINK pLink, out uint pdwStatus);
        void GetSettings(out string ppwszConnectionServer, out string ppwszApiServer, out uint pdwPort, out string ppwszStunTurn,
                         out int piGatewayInstancePriority, out uint pdwMaxGatewayInstanceCount,
                         out uint pdwMaxTimeBetweenGatewayProcessingInSeconds);
        void SetSettings(string pwszConnectionServer, string pwszApiServer, uint dwPort, string pwszStunTurn,
                         int iGatewayInstancePriority, uint dwMaxGatewayInstanceCount,
                         uint dwMaxTimeBetweenGatewayProcessingInSeconds);
        void SetDefaultSettings();
    }
}
