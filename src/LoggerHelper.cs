/*
 * Helpers that wrap a log formatter delegate and turn its output into an OOException. overrideFunc
 * swaps the caller's delegate through ref so every later call appends tinyLink to the formatted
 * text. createOOExeptionWithFormatterResult calls the formatter once and uses the text as the
 * exception message.
 */
using System;

namespace com.priverix.bugtale.agent
{
    public sealed class LoggerHelper
    {
        public static void overrideFunc<TState>(string tinyLink, ref Func<TState, Exception, string> func)
        {
            // The local copy is required because a lambda cannot capture a ref parameter; it also
            // keeps the old delegate for the new one to call.
            var tempFunc = func;
            func = (t, e) =>
            {
                return tempFunc(t, e) + tinyLink;
            };
        }

        public static Exception createOOExeptionWithFormatterResult<TState>(uint level, Func<TState, Exception, string> formatter, TState state, Exception exception, uint defaultLinkLength)
        {
            var message = formatter(state, exception);
            return new OOException(level, message, defaultLinkLength);
        }
    }

    public sealed class OOException : Exception
    {
        private readonly uint _level;
        private readonly string _message;
        public char[] _tinyLink;
        public uint _tinyLinkLength;

        public OOException(uint level, string message, uint defaultLinkLength)
            : base(message)
        {
            this._level = level;
            this._message = message;
            // The char buffer is only sized here and stays zero-filled; _tinyLinkLength is left at
            // 0.
            this._tinyLink = new char[defaultLinkLength];
        }
    }
}
