// Stand-in for the config host: the tips, update notes and announcement texts under
// /activationOneshot/00_configs/<kind>/<file>.txt, and the update index, answered from Data/config/.
using System.Net;

namespace Server
{
    public static partial class Services
    {
        const string ConfigPrefix = "/activationOneshot/00_configs/";

        [Route(ConfigPrefix)]
        static void ConfigText(HttpListenerContext context)
            => ReplyFile(context, "config/" + context.Request.Url.AbsolutePath.Substring(ConfigPrefix.Length), "text/plain; charset=utf-8");

        [Route("/patches/update_index.json")]
        static void UpdateIndex(HttpListenerContext context)
            => ReplyFile(context, "config/update_index.json", "application/json");
    }
}
