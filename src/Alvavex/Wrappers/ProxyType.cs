/*
 * Proxy protocols, with HTTP fixed at 0 and SOCKS5_HOSTNAME at 6.
 */
namespace Alvavex.Wrappers
{
    public enum ProxyType
    {
        HTTP = 0,
        HTTPS,
        HTTP_1_0,
        SOCKS4,
        SOCKS4A,
        SOCKS5,
        SOCKS5_HOSTNAME
    };
}
