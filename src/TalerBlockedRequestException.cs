/*
 * An HttpRequestException subtype carrying only a message, so blocked requests can be caught
 * separately.
 */
using System.Net.Http;

namespace BTCPayServer.Plugins.Taler.Services
{
    public sealed class TalerBlockedRequestException : HttpRequestException
    {
        public TalerBlockedRequestException(string message) : base(message)
        {
        }
    }
}
