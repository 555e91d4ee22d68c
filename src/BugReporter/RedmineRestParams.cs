namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// Where and as whom a report is filed in the Redmine issue tracker, and what it says.
    /// </summary>
    public class RedmineRestParams
    {
        public RedmineRestParams(string uri, string projectId, string tracker, string reporterId, string password,
                                 string subject, string comments, string version, string license)
        {
            Uri = uri;
            ProjectId = projectId;
            Tracker = tracker;
            ReporterId = reporterId;
            Password = password;
            Subject = subject;
            Comments = comments;
            Version = version;
            License = license;
        }

        /// <summary>
        /// The tracker's address, ending with '/'.
        /// </summary>
        public string Uri { get; private set; }

        public string ProjectId { get; private set; }

        /// <summary>
        /// Name of the tracker the issue is filed in.
        /// </summary>
        public string Tracker { get; private set; }

        public string ReporterId { get; private set; }

        public string Password { get; private set; }

        public string Subject { get; private set; }

        public string Comments { get; private set; }

        public string Version { get; private set; }

        public string License { get; private set; }
    }
}
