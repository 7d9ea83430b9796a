// Stand-in for the Evritra update server that com.evritra.utilities.Update and WRITEit's news check
// read: a plain HTTP server on 127.0.0.1 serving the files of one folder by name (GET and HEAD, with
// their Last-Modified time), e.g.
//   Update.xml        the update description, signed (enveloped XML-DSig):
//                     <Update><Application Version="2.0.0.0" Url="WRITEit-Setup.exe" Checksum="SHA-256 hex" Arguments=""/>
//                     <Language Name="de_DE" Version="1.0" Url="de_DE.res" Checksum=".."/></Update>
//   WRITEit-Setup.exe the package the description names (Url relative to the description or absolute)
//   Notification.xml  the signed news: <Notification><Message Language="en"><Header/><Text/><Link/></Message></Notification>
// Usage: mono UpdateServer.exe [port] [folder] [version package]
// It serves the folder (default: "updates" beside it, port 0: a free one) and prints its address. With a
// version and a package file of the folder it writes Update.xml for them. Every unsigned .xml of the
// folder is then signed with the folder's publisher key (publisher.key, made when missing and never
// served), and the public key is printed for the program's "TrustedPublisherKey" app setting.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;

namespace UpdateServer
{
    public class FileServer
    {
        private HttpListener _listener;

        public string Address { get; private set; }
        public string Folder { get; private set; }

        public void Start(int port, string folder)
        {
            Folder = folder;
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
                // Only the file name counts: ".../WRITEit/Update/Update.xml" is the folder's Update.xml.
                string path = Path.Combine(Folder, Path.GetFileName(Uri.UnescapeDataString(context.Request.Url.AbsolutePath)));
                try
                {
                    if (!File.Exists(path) || path.EndsWith(".key"))
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        byte[] body = File.ReadAllBytes(path);
                        context.Response.Headers.Set("Last-Modified", File.GetLastWriteTimeUtc(path).ToString("R"));
                        context.Response.ContentType = path.EndsWith(".xml") ? "text/xml" : "application/octet-stream";
                        context.Response.ContentLength64 = body.Length;
                        if (context.Request.HttpMethod != "HEAD")
                        {
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        /// <summary>Signs the whole document (enveloped signature) and puts the public key into it.</summary>
        public static void Sign(XmlDocument document, RSA key)
        {
            SignedXml signedXml = new SignedXml(document) { SigningKey = key };
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new RSAKeyValue(key));
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>The description of an application package of the folder, unsigned.</summary>
        public static XmlDocument Describe(string folder, string version, string package)
        {
            string checksum;
            using (SHA256 sha = SHA256.Create())
            {
                checksum = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(Path.Combine(folder, package)))).Replace("-", "");
            }
            XmlDocument document = new XmlDocument();
            XmlElement application = (XmlElement)document.AppendChild(document.CreateElement("Update")).AppendChild(document.CreateElement("Application"));
            application.SetAttribute("Version", version);
            application.SetAttribute("Url", package);
            application.SetAttribute("Checksum", checksum);
            application.SetAttribute("Arguments", "");
            return document;
        }
    }

    internal class Program
    {
        private static void Main(string[] args)
        {
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates");
            Directory.CreateDirectory(folder);
            if (args.Length > 3)
            {
                FileServer.Describe(folder, args[2], args[3]).Save(Path.Combine(folder, "Update.xml"));
            }
            string keyFile = Path.Combine(folder, "publisher.key");
            RSA key = new RSACryptoServiceProvider(2048);
            if (File.Exists(keyFile))
            {
                key.FromXmlString(File.ReadAllText(keyFile));
            }
            else
            {
                File.WriteAllText(keyFile, key.ToXmlString(true));
            }
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                XmlDocument document = new XmlDocument() { PreserveWhitespace = true };
                document.Load(file);
                if (document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Count == 0)
                {
                    FileServer.Sign(document, key);
                    document.Save(file);
                }
            }
            FileServer server = new FileServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0, folder);
            Console.WriteLine(server.Address);
            Console.WriteLine("TrustedPublisherKey: " + key.ToXmlString(false));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
