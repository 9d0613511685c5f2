// Stand-in for SharePoint CSOM (Microsoft.SharePoint.Client), which is not served here.
// It holds only the members SPAuditCS calls; ExecuteQuery asks the site at the context's URL
// for its web title over HTTP, with the context's credentials.
using System;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Security;

namespace Microsoft.SharePoint.Client
{
    public class Web
    {
        public string Title { get; internal set; }
    }

    public class ClientContext : IDisposable
    {
        private readonly string url;

        public ClientContext(string url)
        {
            this.url = url;
        }

        public ICredentials Credentials { get; set; }

        public Web Web { get; } = new Web();

        // Only the web title is ever asked for; ExecuteQuery fetches it.
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
        {
        }

        public void ExecuteQuery()
        {
            WebRequest request = WebRequest.Create(url.TrimEnd('/') + "/_api/web/title");
            request.Credentials = Credentials;
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Web.Title = reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
        }
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        private readonly NetworkCredential credential;

        public SharePointOnlineCredentials(string userName, SecureString password)
        {
            credential = new NetworkCredential(userName, password);
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return credential;
        }
    }
}
