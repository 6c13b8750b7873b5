/*
 * Decides whether an HTTP request came from this machine. A request is local when the remote
 * address equals the local address, or, with no usable local address, when the remote address is
 * loopback. A request with no usable remote address counts as local.
 */
using System;
using System.Net;
using Microsoft.AspNetCore.Http;

public static class IsLocalExtension
{
    /// <summary>
    /// Any address whose text is "::1" counts as unset, so an IPv6 loopback remote address skips
    /// the comparisons and the method returns true.
    /// </summary>
    private const string NullIpAddress = "::1";

    public static bool IsLocal(this HttpRequest req)
    {
        var connection = req.HttpContext.Connection;
        if (connection.RemoteIpAddress.IsSet())
        {
            if (connection.LocalIpAddress.IsSet())
            {
                return connection.RemoteIpAddress!.Equals(connection.LocalIpAddress);
            }
            else
            {
                return IPAddress.IsLoopback(connection.RemoteIpAddress!);
            }
        }

        return true;
    }

    private static bool IsSet(this IPAddress? address)
    {
        return address != null && address.ToString() != NullIpAddress;
    }
}
