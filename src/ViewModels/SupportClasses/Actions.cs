/*
 * Holds one action's settings as plain properties: a parameter kind and its raw string, a file
 * path, a password, day and download limits, a silent flag and an error code.
 */
namespace FileDirect.ViewModels.SupportClasses {
    public class Actions {
        public ParameterType Parameter { get; set; }
        public string ParameterString { get; set; }
        public string FilePath { get; set; }
        public string Password { get; set; }
        public int MaxDays { get; set; }
        public int MaxDownloads { get; set; }
        public bool IsSilent { get; set; }
        public int ErrorCode { get; set; }
    }
}
