/*
 * Collects log entries from across the application. With no OnLog subscriber, each entry goes into
 * an in-memory list capped at 1000, which LogDatas reads. With a subscriber, entries are not
 * stored; the event is raised asynchronously through the delegate's BeginInvoke instead.
 */
namespace WebScada
{
    using System;
    using System.Collections.Generic;

    public class Logger
    {
        /// <summary>
        /// Guarded by a lock on itself; the initial capacity of 255 is only a starting size.
        /// </summary>
        private List<LogData> loglist = new List<LogData>(0xff);
        public event EventHandler OnLog;

        /// <summary>
        /// Any exception while recording is swallowed, so a log call never throws to its caller.
        /// </summary>
        public virtual void Log(Severity severity, string source, string message, int area = 0)
        {
            try
            {
                LogData item = new LogData();
                item.datetime = DateTime.Now;
                item.source = source;
                item.severity = severity;
                item.strdata = message;
                if (this.OnLog == null)
                {
                    lock (this.loglist)
                    {
                        // Dropping the oldest entry before adding keeps at most 1000: with 1000
                        // stored, one is removed and the new entry makes 1000 again.
                        if (this.loglist.Count > 999)
                        {
                            this.loglist.RemoveAt(0);
                        }
                        this.loglist.Add(item);
                    }
                }
                else
                {
                    EventHandler handler = new EventHandler(this.LogEvent);
                    // The LogData is passed as sender and the EventArgs as null, so handlers must
                    // cast sender to read the entry.
                    handler.BeginInvoke(item, null, null, null);
                }
            }
            catch
            {
            }
        }

        private void LogEvent(object sender, EventArgs e)
        {
            if (this.OnLog != null)
            {
                this.OnLog(sender, null);
            }
        }

        public void LogInfo(string source, string message)
        {
            this.Log(Severity.Information, source, message, 0);
        }

        public void LogWarning(string source, string message)
        {
            this.Log(Severity.Warning, source, message, 0);
        }

        public void LogError(string source, string message)
        {
            this.Log(Severity.Error, source, message, 0);
        }

        /// <summary>
        /// Returns a copy taken under the lock, which later logging does not change.
        /// </summary>
        public LogData[] LogDatas
        {
            get
            {
                LogData[] list = null;
                lock (this.loglist)
                {
                    list = this.loglist.ToArray();
                }
                return list;
            }
        }

        public class LogData
        {
            public DateTime datetime;
            public Logger.Severity severity;
            public string source;
            public string strdata;
            public string username;
        }

        public enum Severity
        {
            Information,
            Warning,
            Error
        }
    }
}
