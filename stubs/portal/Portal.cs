// Stand-in for the driver portal, which cannot be had here: a small HttpListener server that the
// program reaches through http_proxy, its own addresses unchanged. The driver-list address answers
// the library's DriverDetailsCollection built from catalogue.xml, each FileSize the length of the
// package file in packages/, when user and pass (MD5 of the password, lowercase hex) match
// account.txt, and a non-zero DownloadError with no drivers when they do not.
// /forum/attachments/{Reference}.attach answers that driver's package file, or 404.
// Usage: mono Portal.exe PORT DATA-FOLDER LIST-PATH
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Torleren.DownloadDriverUtilities;

class Portal
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + args[0] + "/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                answer(context, args[1], args[2]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    static void answer(HttpListenerContext context, string data, string listPath)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(DriverDetailsCollection));
        DriverDetailsCollection catalogue;
        using (FileStream file = File.OpenRead(Path.Combine(data, "catalogue.xml")))
        {
            catalogue = (DriverDetailsCollection)serializer.Deserialize(file);
        }
        string path = context.Request.Url.AbsolutePath;
        Console.WriteLine("portal: " + context.Request.Url);
        if (path == listPath)
        {
            DriverDetailsCollection answer = catalogue;
            if (!accountMatches(data, context.Request.QueryString["user"], context.Request.QueryString["pass"]))
            {
                answer = new DriverDetailsCollection();
                answer.DownloadError = 1;
                answer.DownloadDescription = "The login name or password is not correct.";
            }
            else
            {
                foreach (DriverInformation driver in catalogue.DriverDetails)
                {
                    driver.FileSize = new FileInfo(packagePath(data, driver)).Length.ToString();
                }
                answer.DownloadError = DownloadErrors.NO_ERROR;
            }
            context.Response.ContentType = "text/xml";
            serializer.Serialize(context.Response.OutputStream, answer);
            return;
        }
        foreach (DriverInformation driver in catalogue.DriverDetails)
        {
            if (path == "/forum/attachments/" + driver.Reference + ".attach")
            {
                byte[] package = File.ReadAllBytes(packagePath(data, driver));
                context.Response.ContentLength64 = package.Length;
                context.Response.OutputStream.Write(package, 0, package.Length);
                return;
            }
        }
        context.Response.StatusCode = 404;
    }

    static string packagePath(string data, DriverInformation driver)
    {
        return Path.Combine(Path.Combine(data, "packages"), Path.GetFileName(driver.FileName));
    }

    static bool accountMatches(string data, string user, string pass)
    {
        foreach (string line in File.ReadAllLines(Path.Combine(data, "account.txt")))
        {
            string[] account = line.Split(' ');
            if (line.StartsWith("#") || account.Length != 2)
            {
                continue;
            }
            StringBuilder hash = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(account[1])))
            {
                hash.Append(b.ToString("x2"));
            }
            return user == account[0] && pass == hash.ToString();
        }
        return false;
    }
}
