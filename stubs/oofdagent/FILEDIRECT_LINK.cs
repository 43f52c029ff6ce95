// Stand-in for the agent's link record, as its interop types would declare it: only the fields
// that the stand-in agent keeps.
namespace oofdagent
{
    public struct FILEDIRECT_LINK
    {
        public int iFileLinkId;
        public string wszFileWithPath;
        public string wszDescription;
        public uint ulExpirationDate;
        public int iMaximumDownloadCount;
    }
}
