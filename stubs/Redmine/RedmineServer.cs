// Stand-in for the Redmine issue tracker, which can't be had here. It serves the few REST calls
// the crash reporter makes (trackers, uploads, issues) on localhost and keeps what it is sent as
// files in a folder: uploads/<token>, issue-<id>.xml and issue-<id>/<attachment>.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Redmine
{
    public class RedmineServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _projectId;
        private readonly string[] _trackers;
        private readonly string _authorization;
        private readonly string _folder;

        public RedmineServer(int port, string projectId, string[] trackers, string user, string password, string folder)
        {
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            _projectId = projectId;
            _trackers = trackers;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            _folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "uploads"));
        }

        public static void Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.WriteLine("Redmine <port> <project id> <tracker,tracker...> <user> <password> <folder>");
                return;
            }
            var server = new RedmineServer(int.Parse(args[0]), args[1], args[2].Split(','), args[3], args[4], args[5]);
            server.Start();
            Console.WriteLine("Listening on http://localhost:{0}/, press Enter to stop.", args[0]);
            Console.ReadLine();
            server.Stop();
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    int status;
                    XElement answer = null;
                    try
                    {
                        status = Handle(context.Request, out answer);
                    }
                    catch (Exception)
                    {
                        status = 400;
                    }
                    response.StatusCode = status;
                    if (answer != null)
                    {
                        byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                        response.ContentType = "application/xml";
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                }
            }
        }

        private int Handle(HttpListenerRequest request, out XElement answer)
        {
            answer = null;
            // Only basic authentication with exactly these credentials passes here, while Redmine
            // also accepts an API key.
            if (request.Headers["Authorization"] != _authorization)
            {
                return 401;
            }
            string call = request.HttpMethod + " " + request.Url.AbsolutePath;
            if (call == "GET /trackers.xml")
            {
                // Tracker ids are positions in the given list, counting from 1, unlike Redmine,
                // which takes them from its database.
                answer = new XElement("trackers", new XAttribute("type", "array"),
                    _trackers.Select((name, i) => new XElement("tracker", new XElement("id", i + 1), new XElement("name", name))));
                return 200;
            }
            if (call == "POST /uploads.xml")
            {
                string token = Guid.NewGuid().ToString("N");
                using (FileStream file = File.Create(Path.Combine(_folder, "uploads", token)))
                {
                    request.InputStream.CopyTo(file);
                }
                answer = new XElement("upload", new XElement("token", token));
                return 201;
            }
            if (call == "POST /issues.xml")
            {
                XElement issue = XElement.Load(request.InputStream);
                int tracker = (int)issue.Element("tracker_id");
                // Only the project and tracker are checked here, while Redmine also validates
                // other fields, such as a required subject, answering 422 too.
                if ((string)issue.Element("project_id") != _projectId || tracker < 1 || tracker > _trackers.Length)
                {
                    return 422;
                }
                // Ids come from counting the issue files already saved, whereas Redmine takes them
                // from its database.
                int id = Directory.GetFiles(_folder, "issue-*.xml").Length + 1;
                string attachments = Path.Combine(_folder, "issue-" + id);
                Directory.CreateDirectory(attachments);
                foreach (XElement upload in issue.Descendants("upload"))
                {
                    File.Move(Path.Combine(_folder, "uploads", (string)upload.Element("token")),
                              Path.Combine(attachments, Path.GetFileName((string)upload.Element("filename"))));
                }
                issue.Save(Path.Combine(_folder, "issue-" + id + ".xml"));
                // The answer holds only the new id, while Redmine returns the whole created issue.
                answer = new XElement("issue", new XElement("id", id));
                return 201;
            }
            return 404;
        }
    }
}
