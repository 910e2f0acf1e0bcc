// Stand-in for the reference downloads of the 2D mode (pool data CSV, Cerfa PDF, Cerfa number CSV):
// GET /data/NAME answers Data/downloads/NAME, or 404 when there is no such file.
using System.IO;
using System.Net;

namespace Server
{
    public static partial class Services
    {
        [Route("/data/")]
        static void Downloads(HttpListenerContext context)
        {
            string name = Path.GetFileName(context.Request.Url.AbsolutePath);
            ReplyFile(context, Path.Combine("downloads", name), name.EndsWith(".pdf") ? "application/pdf" : "text/csv");
        }
    }
}
