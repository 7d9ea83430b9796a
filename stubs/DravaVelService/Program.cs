// Stand-in for the DravaVel sign-in service that com.evritra.writeanywhere.dravavel calls (its user-info
// service ".../ukiinter/1.0/get" and its passport logout ".../interserver/authen/1.2/clientlogout").
// A plain HTTP server on 127.0.0.1 holding a few users and the tokens it issued, in memory:
//   POST .../signin        form username, password, realm  -> <TicketInfos> with the "lpsust" token
//   POST .../get?lpsust=T  (user info)                       -> <userkeyinfo><oneuser>..., T unknown -> <Error>
//   POST .../clientlogout  form lpsust                       -> empty answer and the token is dropped, unknown -> <Error>
// Error answers carry HTTP 400 and <Error><Code>USS-nnnn</Code><Message>..</Message></Error>.
// Usage: mono DravaVelService.exe [port]   (no port: a free one; the base address is printed)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace DravaVelService
{
    public class SignInServer
    {
        private class User
        {
            public long Uid;
            public string Name, Password, FirstName, LastName, Email;
        }

        private static readonly User[] Users =
        {
            new User { Uid = 1001, Name = "ada", Password = "lovelace", FirstName = "Ada", LastName = "Lovelace", Email = "ada@dravavel.test" },
            new User { Uid = 1002, Name = "alan", Password = "turing", FirstName = "Alan", LastName = "Turing", Email = "alan@dravavel.test" },
            new User { Uid = 1003, Name = "grace", Password = "hopper", FirstName = "Grace", LastName = "Hopper", Email = "grace@dravavel.test" },
        };

        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        private HttpListener _listener;

        public string Address { get; private set; }

        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Address);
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
                    return;
                }
                NameValueCollection form = new NameValueCollection();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    foreach (string pair in reader.ReadToEnd().Split('&'))
                    {
                        string[] kv = pair.Split(new[] { '=' }, 2);
                        form[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                    }
                }
                int status = 200;
                XElement answer;
                lock (_tokens)
                {
                    answer = Answer(context.Request.Url.AbsolutePath.TrimEnd('/'), context.Request.QueryString, form, ref status);
                }
                byte[] body = answer == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.StatusCode = answer != null && answer.Name == "Error" ? 400 : status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private XElement Answer(string path, NameValueCollection query, NameValueCollection form, ref int status)
        {
            if (path.EndsWith("/signin"))
            {
                User user = Users.FirstOrDefault(u => u.Name == form["username"]);
                if (user == null)
                {
                    return Error("USS-0103", "No such account");
                }
                if (user.Password != form["password"])
                {
                    return Error("USS-0101", "Wrong password");
                }
                string token = Guid.NewGuid().ToString("N");
                _tokens[token] = user;
                return new XElement("TicketInfos", new XElement("TicketInfo",
                    new XElement("Realm", form["realm"]), new XElement("Name", "lpsust"), new XElement("Value", token),
                    new XElement("TTL", "86400"), new XElement("verfied", 1)));
            }
            if (path.EndsWith("/get") || path.EndsWith("/clientlogout"))
            {
                string token = path.EndsWith("/get") ? query["lpsust"] : form["lpsust"];
                if (string.IsNullOrEmpty(token))
                {
                    return Error("USS-0542", "Token not offered");
                }
                User user;
                if (!_tokens.TryGetValue(token, out user))
                {
                    return Error("USS-0540", "Token is invalid");
                }
                if (path.EndsWith("/clientlogout"))
                {
                    _tokens.Remove(token);
                    return null;
                }
                return new XElement("userkeyinfo", new XElement("oneuser",
                    new XElement("uid", user.Uid), new XElement("lastname", user.LastName), new XElement("firstname", user.FirstName),
                    new XElement("emails", new XElement("email", user.Email), new XElement("isdefault", 1), new XElement("emailid", user.Uid)),
                    new XElement("version", 1)));
            }
            status = 404;
            return null;
        }

        private static XElement Error(string code, string message)
        {
            return new XElement("Error", new XElement("Code", code), new XElement("TimeStamp", DateTime.UtcNow.ToString("o")), new XElement("Message", message));
        }
    }

    internal class Program
    {
        private static void Main(string[] args)
        {
            SignInServer server = new SignInServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine(server.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
