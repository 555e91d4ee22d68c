/*
 * Files crash and bug reports as issues in a Redmine tracker over its REST API. CrashReport first
 * zips the requested folders, trees and files in memory. It uploads the bytes to uploads.xml and
 * hands the returned token to FileIssue. FileIssue looks up the tracker's id by name and posts the
 * issue XML, while BugReport goes straight to FileIssue. Each request gets a fresh WebClient from
 * CreateClient, so calls share no state, and the upload must come first because the issue claims
 * it by token.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// Files reports in the Redmine issue tracker through its REST API (XML, basic authentication).
    /// Every failure throws.
    /// </summary>
    public static class Reporter
    {
        /// <summary>
        /// Name of the assembly the process started from, not of this library's assembly.
        /// </summary>
        public static string GetApplicationName()
        {
            return Assembly.GetEntryAssembly().GetName().Name;
        }

        /// <summary>
        /// Files the issue with one zip attached: the files directly in each of folders, each of
        /// trees whole under its own folder name, and files (null: none). Missing folders are
        /// skipped.
        /// </summary>
        public static void CrashReport(RedmineRestParams rp, object exception, string[] folders, string[] trees, string[] files)
        {
            // The answer is an upload element whose token child names the stored bytes; the issue
            // below claims them by that token as report.zip.
            XElement answer = XElement.Parse(Encoding.UTF8.GetString(
                CreateClient(rp, "application/octet-stream").UploadData(rp.Uri + "uploads.xml", Zip(folders, trees, files))));
            FileIssue(rp, exception, new XElement("uploads", new XAttribute("type", "array"),
                new XElement("upload",
                    new XElement("token", (string)answer.Element("token")),
                    new XElement("filename", "report.zip"),
                    new XElement("content_type", "application/zip"))));
        }

        /// <summary>
        /// Files the same issue as CrashReport, without the attachment.
        /// </summary>
        public static void BugReport(RedmineRestParams rp, object exception, string[] folders, string[] trees, string[] files)
        {
            FileIssue(rp, exception, null);
        }

        private static void FileIssue(RedmineRestParams rp, object exception, XElement uploads)
        {
            // Issues take a tracker id, so the configured name is matched against the trackers
            // list; the comparison is exact and case-sensitive, and First throws when no tracker
            // matches.
            XElement trackers = XElement.Parse(CreateClient(rp, null).DownloadString(rp.Uri + "trackers.xml"));
            XElement tracker = trackers.Elements("tracker").First(t => (string)t.Element("name") == rp.Tracker);
            // XElement drops null content, so a null uploads leaves the issue without an uploads
            // element. The description holds the comments, then version and licence lines, a blank
            // line and the exception's ToString text.
            var issue = new XElement("issue",
                new XElement("project_id", rp.ProjectId),
                new XElement("tracker_id", (string)tracker.Element("id")),
                new XElement("subject", rp.Subject),
                new XElement("description", string.Format("{0}\nVersion: {1}\nLicense: {2}\n\n{3}", rp.Comments, rp.Version, rp.License, exception)),
                uploads);
            CreateClient(rp, "application/xml").UploadString(rp.Uri + "issues.xml", issue.ToString());
        }

        private static WebClient CreateClient(RedmineRestParams rp, string contentType)
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            // Basic authentication, the base64 of id:password in UTF-8, set as a header so that it
            // goes with the first request rather than after a challenge.
            client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(rp.ReporterId + ":" + rp.Password));
            // GET requests pass null and send no content type.
            if (contentType != null)
            {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
            }
            return client;
        }

        private static byte[] Zip(string[] folders, string[] trees, string[] files)
        {
            using (var zip = new MemoryStream())
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                {
                    // Only files directly in each folder go to the archive root under their bare
                    // names; two folders with the same file name give two entries of that name.
                    foreach (string folder in folders.Where(Directory.Exists))
                    {
                        foreach (string file in Directory.GetFiles(folder))
                        {
                            AddFile(archive, file, Path.GetFileName(file));
                        }
                    }
                    foreach (string tree in trees.Where(Directory.Exists))
                    {
                        // root is the tree's parent, so entry names keep the tree's own folder
                        // name: tree C:\data\logs\ is trimmed to C:\data\logs, root is C:\data,
                        // and file C:\data\logs\a\b.txt becomes entry logs/a/b.txt, with zip's
                        // forward slashes.
                        string root = Path.GetDirectoryName(Path.GetFullPath(tree).TrimEnd(Path.DirectorySeparatorChar));
                        foreach (string file in Directory.GetFiles(tree, "*", SearchOption.AllDirectories))
                        {
                            AddFile(archive, file, Path.GetFullPath(file).Substring(root.Length + 1).Replace('\\', '/'));
                        }
                    }
                    foreach (string file in files ?? new string[0])
                    {
                        AddFile(archive, file, Path.GetFileName(file));
                    }
                }
                // Read after the archive is disposed, because disposing writes the zip's central
                // directory into the stream.
                return zip.ToArray();
            }
        }

        private static void AddFile(ZipArchive archive, string file, string entryName)
        {
            // The log file may still be open for writing.
            using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (Stream entry = archive.CreateEntry(entryName).Open())
            {
                source.CopyTo(entry);
            }
        }
    }
}
