// Stand-in for the licence service: every activation or deactivation is refused, whatever the credentials.
using System.Net;

namespace Server
{
    public static partial class Services
    {
        [Route("/licence")]
        static void Licence(HttpListenerContext context)
            => Reply(context, 200, "application/json", "{\"status\":\"refused\",\"error\":\"Login.CredentialsError\"}");
    }
}
