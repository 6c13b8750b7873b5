/*
 * Exception subclass adding no members; its three constructors pass the message and inner
 * exception straight to the base Exception.
 */
using System;

namespace AyaNova.Util
{
    public class ReportRenderTimeOutException : Exception
    {
        public ReportRenderTimeOutException() { }
        public ReportRenderTimeOutException(string message) : base(message) { }
        public ReportRenderTimeOutException(string message, Exception inner) : base(message, inner) { }
    }
}
