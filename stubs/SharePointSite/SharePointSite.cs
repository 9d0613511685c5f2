// Stand-in for a SharePoint Online site, which can't be reached from here. It listens on a
// loopback URL and answers <url>/_api/web/title with the site's title when the request's Basic
// credentials are the one account's, 401 otherwise.
// Run as a program: SharePointSite.exe <url> <user> <password> <title>, serving until ended.
using System;
using System.Net;
using System.Text;
using System.Threading;

public class SharePointSite : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string titlePath;
    private readonly string expectedAuthorization;
    private readonly byte[] title;

    public SharePointSite(string url, string userName, string password, string title)
    {
        var prefix = url.TrimEnd('/') + "/";
        titlePath = new Uri(prefix).AbsolutePath + "_api/web/title";
        expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        this.title = Encoding.UTF8.GetBytes(title);
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            var response = context.Response;
            if (context.Request.Url.AbsolutePath != titlePath)
            {
                response.StatusCode = 404;
            }
            else if (context.Request.Headers["Authorization"] != expectedAuthorization)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
            }
            else
            {
                response.ContentType = "text/plain; charset=utf-8";
                response.OutputStream.Write(title, 0, title.Length);
            }
            response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }

    public static void Main(string[] args)
    {
        using (new SharePointSite(args[0], args[1], args[2], args[3]))
        {
            Console.WriteLine("Serving " + args[0] + "/_api/web/title; end with Ctrl+C");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
