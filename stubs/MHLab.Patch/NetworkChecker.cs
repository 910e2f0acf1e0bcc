// Stand-in for MHLab.Patch (MHLab.Patch.Core.Client.IO): only the members the project calls.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MHLab.Patch.Core.Client.IO
{
    public interface INetworkChecker
    {
        bool IsRemoteServiceAvailable(string url);
    }

    // Asks the service for the url over HTTP; it is available when it answers with a success status.
    public class NetworkChecker : INetworkChecker
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public bool IsRemoteServiceAvailable(string url)
        {
            try
            {
                return Task.Run(async () =>
                {
                    using (var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        return response.IsSuccessStatusCode;
                }).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
