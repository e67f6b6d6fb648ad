/*
 * Supplies built-in clock, blink and constant channels. The constructor registers each one with
 * Env.Current, marked Good, and keeps the clock and blink channels in a list. Start runs a thread
 * that calls DoUpdate about every 100 ms until Stop signals exitEvent. DoUpdate counts ticks from
 * 1 to 10 to pace updates: seconds and milliseconds every tick, the other clock values once every
 * ten ticks, and the blink flags at three different rates.
 */
namespace WebScada
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public class SystemPlug
    {
        private System.Threading.Thread updaterThread;
        /// <summary>
        /// Signalled by Stop to end the updater loop; Start resets it so a new thread doesn't exit
        /// at once.
        /// </summary>
        private ManualResetEvent exitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Channels that DoUpdate refreshes; the true and false constants are registered but not
        /// added here.
        /// </summary>
        private List<BaseChannel> channels = new List<BaseChannel>();

        /// <summary>
        /// One BaseChannelInfo object is passed to every BaseChannel constructor, and only some
        /// fields are reassigned before each call. Fields left alone carry over from the previous
        /// channel, so Date and Time keep the NaN range set for DateTime, and Week keeps the NaN
        /// range set for Blink. Default values are text: the current local date and time, formatted
        /// the same way DoUpdate formats them, and "0" for the blink flags.
        /// </summary>
        public SystemPlug()
        {
            DateTime datetime = DateTime.Now;
            BaseChannelInfo config = new BaseChannelInfo();

            config.name = "DateTime";
            config.plugid = "system";
            config.rangeMax = double.NaN;
            config.rangeMin = double.NaN;
            config.readOnly = true;
            config.description = StringResources.DateTime;
            config.defValue = datetime.ToString();
            config.dataType = typeof(string);
            config.unit = "";
            BaseChannel c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Date";
            config.readOnly = true;
            config.description = StringResources.Date;
            config.defValue = datetime.ToShortDateString();
            config.dataType = typeof(string);
            config.unit = "";
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Time";
            config.readOnly = true;
            config.description = StringResources.Time;
            config.defValue = datetime.ToLongTimeString();
            config.dataType = typeof(string);
            config.unit = "";
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Year";
            config.readOnly = true;
            config.description = StringResources.Year;
            config.defValue = datetime.Year.ToString();
            config.dataType = typeof(int);
            config.unit = "";
            // From Year onward, the numeric clock channels set their own ranges; the string
            // channels before them keep NaN.
            config.rangeMax = 9999;
            config.rangeMin = 0;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Month";
            config.readOnly = true;
            config.description = StringResources.Month;
            config.defValue = datetime.Month.ToString();
            config.dataType = typeof(int);
            config.unit = "";
            config.rangeMax = 12;
            config.rangeMin = 1;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Day";
            config.readOnly = true;
            config.description = StringResources.Day;
            config.defValue = datetime.Day.ToString();
            config.dataType = typeof(int);
            config.unit = "";
            config.rangeMax = 31;
            config.rangeMin = 1;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Hour";
            config.readOnly = true;
            config.description = StringResources.Hour;
            config.defValue = datetime.Hour.ToString();
            config.dataType = typeof(int);
            config.unit = "";
            config.rangeMax = 24;
            config.rangeMin = 0;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Minute";
            config.readOnly = true;
            config.description = StringResources.Minute;
            config.defValue = datetime.Minute.ToString();
            config.dataType = typeof(int);
            config.unit = "";
            config.rangeMax = 60;
            config.rangeMin = 0;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Second";
            config.readOnly = true;
            config.description = StringResources.Second;
            config.defValue = datetime.Second.ToString();
            config.dataType = typeof(int);
            config.unit = "s";
            config.rangeMax = 60;
            config.rangeMin = 0;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Millisecond";
            config.readOnly = true;
            config.description = StringResources.Millisecond;
            config.defValue = datetime.Millisecond.ToString();
            config.dataType = typeof(int);
            config.unit = "ms";
            config.rangeMax = 1000;
            config.rangeMin = 0;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "BlinkSlow";
            config.readOnly = true;
            config.description = StringResources.BlinkSlow;
            config.defValue = "0";
            config.dataType = typeof(bool);
            config.unit = "";
            config.rangeMax = double.NaN;
            config.rangeMin = double.NaN;
            c = new BaseChannel(config);
            channels.Add(c);
            c.StatusFlags = ChannelStatusFlags.Good;
            Env.Current.AddChannel(c);

            config.name = "BlinkFast";
            config.readOnly = true;
            config.description = StringResources.BlinkFast;
            config.defValue = "0";
            config.dataType = typeof(bool);
            config.unit = "";
            config.rangeMax = double.NaN;
            config.rangeMin = double.NaN;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Blink";
            config.readOnly = true;
            config.description = StringResources.Blink;
            config.defValue = "0";
            config.dataType = typeof(bool);
            config.unit = "";
            config.rangeMax = double.NaN;
            config.rangeMin = double.NaN;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            config.name = "Week";
            config.readOnly = true;
            config.description = StringResources.Week;
            config.defValue = weekday(datetime.DayOfWeek);
            config.dataType = typeof(string);
            config.unit = "";
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            channels.Add(c);
            Env.Current.AddChannel(c);

            // The "true" and "false" constant bool channels are registered with Env.Current only.
            // They are not in channels, so DoUpdate never changes them and they keep their default
            // values.
            config.name = "true";
            config.readOnly = true;
            config.description = "True";
            config.defValue = "True";
            config.dataType = typeof(bool);
            config.unit = "";
            config.rangeMax = double.NaN;
            config.rangeMin = double.NaN;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            Env.Current.AddChannel(c);

            config.name = "false";
            config.readOnly = true;
            config.description = "False";
            config.defValue = "False";
            config.dataType = typeof(bool);
            config.unit = "";
            config.rangeMax = double.NaN;
            config.rangeMin = double.NaN;
            c = new BaseChannel(config);
            c.StatusFlags = ChannelStatusFlags.Good;
            Env.Current.AddChannel(c);
        }

        /// <summary>
        /// Maps the day to its localized name from StringResources; all seven days are covered, so
        /// the empty default is never returned for a defined DayOfWeek value.
        /// </summary>
        private string weekday(System.DayOfWeek d)
        {
            string s = "";
            switch (d)
            {
                case DayOfWeek.Monday:
                    s = StringResources.Monday;
                    break;
                case DayOfWeek.Tuesday:
                    s = StringResources.Tuesday;
                    break;
                case DayOfWeek.Wednesday:
                    s = StringResources.Wednesday;
                    break;
                case DayOfWeek.Thursday:
                    s = StringResources.Thursday;
                    break;
                case DayOfWeek.Friday:
                    s = StringResources.Friday;
                    break;
                case DayOfWeek.Saturday:
                    s = StringResources.Saturday;
                    break;
                case DayOfWeek.Sunday:
                    s = StringResources.Sunday;
                    break;
            }

            return s;
        }

        /// <summary>
        /// Runs Stop so the updater thread is ended if the plug is finalized without an explicit
        /// Stop.
        /// </summary>
        ~SystemPlug()
        {
            Stop();
        }

        /// <summary>
        /// exitEvent is reset before the thread starts, so the signal from an earlier Stop can't
        /// end the new loop on its first wait.
        /// </summary>
        public void Start()
        {
            updaterThread = new Thread(UpdaterThreadProc);
            exitEvent.Reset();
            updaterThread.Start();
            this.startTime = DateTime.Now.ToString();
        }

        /// <summary>
        /// Signals the loop and waits up to 1 second; a thread still running after that is aborted.
        /// Does nothing if Start was never called or Stop already ran.
        /// </summary>
        public void Stop()
        {
            if (updaterThread != null)
            {
                exitEvent.Set();
                if (!updaterThread.Join(1000))
                {
                    updaterThread.Abort();
                }
                this.updaterThread = null;
                this.stopTime = DateTime.Now.ToString();
            }
        }

        /// <summary>
        /// Local time text of the last Start and the last Stop.
        /// </summary>
        private string startTime;
        private string stopTime;

        /// <summary>
        /// Tick counter kept across DoUpdate calls; it stays within 1 to 10.
        /// </summary>
        private int tick = 0;
        /// <summary>
        /// Called about every 100 ms. tick runs 1, 2, … 10, and the 11th increment is wrapped back
        /// to 1 before any channel is compared. The wrap sits inside the loop, so it relies on
        /// channels being non-empty, which the constructor ensures. Each channel is matched by its
        /// name, ignoring case.
        /// </summary>
        private void DoUpdate()
        {
            DateTime datetime = DateTime.Now;
            ++tick;
            foreach (var c in channels)
            {
                if (tick > 10)
                {
                    tick = 1;
                }
                if (c.Name.Equals("datetime", StringComparison.OrdinalIgnoreCase))
                {
                    // True only at tick 10, once every ten calls, so these clock values refresh
                    // about once a second.
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.ToString());
                    }
                }
                else if (c.Name.Equals("date", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.ToShortDateString());
                    }
                }
                else if (c.Name.Equals("time", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.ToLongTimeString());
                    }
                }
                else if (c.Name.Equals("year", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.Year);
                    }
                }
                else if (c.Name.Equals("month", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.Month);
                    }
                }
                else if (c.Name.Equals("day", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.Day);
                    }
                }
                else if (c.Name.Equals("week", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(weekday(datetime.DayOfWeek));
                    }
                }
                else if (c.Name.Equals("hour", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.Hour);
                    }
                }
                else if (c.Name.Equals("minute", StringComparison.OrdinalIgnoreCase))
                {
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(datetime.Minute);
                    }
                }
                else if (c.Name.Equals("second", StringComparison.OrdinalIgnoreCase))
                {
                    // Second and Millisecond refresh on every call, so Millisecond moves in steps
                    // of about 100.
                    c.DoUpdate(datetime.Second);
                }
                else if (c.Name.Equals("millisecond", StringComparison.OrdinalIgnoreCase))
                {
                    c.DoUpdate(datetime.Millisecond);
                }
                else if (c.Name.Equals("blinkfast", StringComparison.OrdinalIgnoreCase))
                {
                    // Toggles at ticks 2, 4, 6, 8 and 10: every 200 ms, giving a full on-off cycle
                    // of about 400 ms.
                    if (tick % 2 == 0)
                    {
                        c.DoUpdate(!c.boolValue);
                    }
                }
                else if (c.Name.Equals("blinkslow", StringComparison.OrdinalIgnoreCase))
                {
                    // Toggles at ticks 5 and 10: every 500 ms, giving a cycle of about 1 second.
                    if (tick % 5 == 0)
                    {
                        c.DoUpdate(!c.boolValue);
                    }
                }
                else if (c.Name.Equals("blink", StringComparison.OrdinalIgnoreCase))
                {
                    // Toggles only at tick 10: every second, giving a cycle of about 2 seconds.
                    if (tick % 10 == 0)
                    {
                        c.DoUpdate(!c.boolValue);
                    }
                }
            }
        }
        /// <summary>
        /// Updates once before the first wait. WaitOne returns false after each 100 ms timeout,
        /// which runs another update, and true once Stop sets exitEvent, which ends the loop. The
        /// abort that Stop uses after its 1-second wait is caught here.
        /// </summary>
        private void UpdaterThreadProc()
        {
            try
            {
                do
                {
                    DoUpdate();
                }
                while (!exitEvent.WaitOne(100, false));

            }
            catch (ThreadAbortException)
            {
            }
        }
    }
}
