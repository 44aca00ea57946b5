/*
 * Splits a negotiation Uri into pieces, each derived from Url on every read, and carries an access
 * token that is set separately. When Url is null, every derived piece is an empty string.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using Newtonsoft.Json;

namespace zenvevan.Models.Chat
{
    public class NegotiateInfo
    {
        public Uri Url { get; set; }
        public string UrlWithoutQuery
        {
            get
            {
                if (Url == null)
                    return string.Empty;
                // Url must hold a query here, since the index of '?' is used as the substring
                // length. For a path and query of /chat?hub=x, the index is 5 and values is /chat,
                // which is then joined to the scheme and authority.
                var values = Url.PathAndQuery.Substring(0, Url.PathAndQuery.IndexOf("?"));
                return Url.Scheme + "://" + Url.Authority + values;
            }
        }

        public string Query
        {
            get
            {
                if (Url == null)
                    return string.Empty;
                // Uri.Query starts with '?', so Substring(1) drops it: ?hub=x becomes hub=x.
                return Url.Query.Substring(1);
            }
        }

        public string HubName
        {
            get
            {
                if (Url == null)
                    return string.Empty;
                // Takes the text between the first '=' and the next one, if any: ?hub=x gives x.
                return Url.Query.Split('=')[1];
            }
        }

        public string AccessToken { get; set; }
    }
}
