/*
 * A single process-wide logger that forwards each level to System.Diagnostics.Trace. Info, Warn
 * and Error become trace events, Trace writes plain lines, Fatal calls Trace.Fail, and Debug does
 * nothing. The formatted overloads swallow any exception, such as a FormatException from a format
 * string that does not match its arguments, so they do not throw. The message-only overloads have
 * no such guard.
 */
using System;
using System.Diagnostics;

namespace UiPath.Terminal.Helpers
{
    public class Log
    {
        /// <summary>
        /// Created once at type load and exposed through Instance; the class holds no other state.
        /// </summary>
        private static Log instance = new Log();

        public static Log Instance { get { return instance; } }

        /// <summary>
        /// Writes the exception text, then, when present, its stack trace and the inner exception's
        /// message as separate error entries.
        /// </summary>
        public void Error(Exception ex)
        {
            System.Diagnostics.Trace.TraceError(ex.ToString());
            if (ex.StackTrace != null)
                System.Diagnostics.Trace.TraceError(ex.StackTrace);
            if (ex.InnerException != null)
                System.Diagnostics.Trace.TraceError(ex.InnerException.Message);
        }

        public void Info(string message)
        {

            System.Diagnostics.Trace.TraceInformation(message);
        }

        public void Info(string format, params object[] args)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation(format, args);
            }
            catch
            {
                // ignored
            }
        }

        public void Trace(object obj)
        {

            System.Diagnostics.Trace.WriteLine(obj);
        }

        public void Trace(string format, params object[] args)
        {
            try
            {
                // The string is formatted here, inside the try, so a format mismatch is swallowed
                // instead of thrown.
                System.Diagnostics.Trace.WriteLine(String.Format(format, args));
            }
            catch
            {
                // ignored
            }
        }

        public void Fatal(string message)
        {
            System.Diagnostics.Trace.Fail(message);
        }

        public void Fatal(string format, params object[] args)
        {
            try
            {
                System.Diagnostics.Trace.Fail(String.Format(format, args));
            }
            catch { 
                // ignored
            }
        }

        public void Warn(string message)
        {
            System.Diagnostics.Trace.TraceWarning(message);
        }

        public void Warn(string format, params object[] args)
        {
            try
            {
                System.Diagnostics.Trace.TraceWarning(format, args);
            }
            catch 
            {
                // ignored
            }
        }

        /// <summary>
        /// Both Debug overloads have empty bodies, so nothing is written, although callers still
        /// evaluate the arguments.
        /// </summary>
        public void Debug(string message) { }

        public void Debug(string format, params object[] args) { }

        public void Error(string message)
        {
            System.Diagnostics.Trace.TraceError(message);
        }

        public void Error(string format, params object[] args)
        {
            try
            {
                System.Diagnostics.Trace.TraceError(format, args);
            }
            catch 
            {
                // ignored
            }
        }
    }
}
