/*
 * Collects timestamped log lines in memory behind a lazily created singleton. WriteLine prefixes
 * each line with hh:mm:ss: and pushes it onto two concurrent queues. Get drains one queue into a
 * cumulative buffer and returns everything logged so far. GetDiff drains the other queue into a
 * second buffer, returns that text and clears it, so each call yields only the lines since the
 * previous GetDiff. Creating the instance logs an APPSTART line and the app package version.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Windows.ApplicationModel;

namespace Dental.Utils.Core
{
    [Singleton]
    public class RunningLog
    {
        public RunningLog()
        {
            WriteLine("APPSTART @ " + DateTime.Today.Date.ToShortDateString());

            StartupEntry();
        }


        private void StartupEntry()
        {
            PackageVersion packageVersion = Package.Current.Id.Version;

            string version =
                $"{packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision}";

            WriteLine("APPVERSION {0}", version);
        }

        private void ImplWriteLine(string str)
        {
        }

        private void ImplWriteLine(string format, params object[] args)
        {
        }

        /// <summary>
        /// A line marked with its category, e.g. "[Communication] Request: ...".
        /// </summary>
        public void Add(LogItem.CategoryEnum category, string text) => WriteLine($"[{category}] {text}");

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteLineIgnore(string format, params object[] args)
        {
            ImplWriteLine(format, args);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteLine(string format, params object[] args)
        {
            try
            {
                DateTime now = DateTime.Now;
                // The caller's format is applied first and the time prefix after it. For example,
                // WriteLine("{0} started", "Load::3") at 09:05:07 queues "09:05:07:Load::3
                // started". A bad format is swallowed by the catch below, and nothing is queued
                // for that call.
                string str = string.Format("{0:D2}:{1:D2}:{2:D2}:{3}", now.Hour, now.Minute,
                    now.Second, string.Format(format, args));

                // Both queues get the same line, so Get and GetDiff can drain independently
                // without taking each other's entries.
                _additive.Enqueue(str);
                _additiveDiff.Enqueue(str);

                ImplWriteLine(format, args);
            }
            catch
            {
                // ignored
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteLine(string str)
        {
            try
            {
                DateTime now = DateTime.Now;
                // Unlike the params overload, str is not treated as a format, so any braces in it
                // are logged literally.
                string dstr = string.Format("{0:D2}:{1:D2}:{2:D2}:{3}", now.Hour, now.Minute, now.Second, str);

                _additive.Enqueue(dstr);
                _additiveDiff.Enqueue(dstr);

                ImplWriteLine(str);
            }
            catch
            {
                // ignored
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Conditional("DEBUG")]
        public void WriteLineDebug(string str)
        {
            DateTime now = DateTime.Now;

            lock (_log)
            {
                try
                {
                    _log.AppendFormat("{0:D2}:{1:D2}:{2:D2}:{3}\r\n", now.Hour, now.Minute, now.Second, str);
                }
                catch (FormatException)
                {
                    // ignored
                }
            }

            lock (_diff)
            {
                try
                {
                    _diff.AppendFormat("{0:D2}:{1:D2}:{2:D2}:{3}\r\n", now.Hour, now.Minute, now.Second, str);
                }
                catch (FormatException)
                {
                    // ignored
                }
            }

            ImplWriteLine(str);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LogStacktrace(string action)
        {
            WriteLine("{0} @ {1}", action, Environment.StackTrace);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetStacktrace()
        {
            return Environment.StackTrace;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LogException(Exception e, string? action = null, [CallerFilePath] string? sourceFile = null,
            [CallerMemberName] string? method = null, [CallerLineNumber] int lNumber = 0)
        {
            // Each part is prepended in turn, giving file:line *** method *** action *** SEVERE
            // *** exception, e.g. "Main.cs:42 *** Load *** open *** SEVERE ***
            // System.IO.IOException: ...". The caller arguments are filled in at the call site
            // when not passed.
            string str = $"SEVERE *** {e}";

            if (!string.IsNullOrEmpty(action))
            {
                str = action + " *** " + str;
            }

            if (!string.IsNullOrEmpty(method))
            {
                str = method + " *** " + str;
            }

            if (!string.IsNullOrEmpty(sourceFile))
            {
                str = $"{sourceFile}:{lNumber} *** {str}";
            }

            WriteLine(str);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LogExceptionWithParameters(Exception e, params object?[] args)
        {
            StringBuilder builder = new();
            foreach (object? arg in args)
            {
                if (arg == null)
                {
                    builder.Append("null");
                }
                else
                {
                    builder.Append(arg);
                }

                builder.Append(", ");
            }

            // Drops the trailing ", ", so arguments (1, null) give "(1, null)" and no arguments
            // give "()".
            if (builder.Length > 0)
            {
                builder.Length -= 2;
            }

            string str = $"SEVERE *** ({builder}) *** {e}";

            WriteLine(str);
        }

        public string Get()
        {
            // Unlike GetDiff, this never clears _log, so the returned text grows with each call.
            lock (_log)
            {
                while (_additive.TryDequeue(out string key))
                {
                    _log.AppendLine(key);
                }

                return _log.ToString();
            }
        }

        public static RunningLog Instance
        {
            get
            {
                return Nested.SingletonInstance;
            }
        }

        public string GetDiff()
        {
            lock (_diff)
            {
                // Holding the lock across drain, read and clear keeps concurrent GetDiff calls
                // from returning the same lines twice.
                while (_additiveDiff.TryDequeue(out string? key))
                {
                    _diff.AppendLine(key);
                }

                string result = _diff.ToString();
                _diff.Clear();
                return result;
            }
        }

        private class Nested
        {
            /// <summary>
            /// The explicit static constructor delays creation of the instance until Instance is
            /// first read.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly RunningLog SingletonInstance = new();
        }

        private readonly StringBuilder _log = new();
        private readonly ConcurrentQueue<string> _additive = new();
        private readonly ConcurrentQueue<string> _additiveDiff = new();
        private readonly StringBuilder _diff = new();
    }

    /// <summary>
    /// What a log line is about.
    /// </summary>
    public static class LogItem
    {
        public enum CategoryEnum
        {
            Communication,
        }
    }
}
