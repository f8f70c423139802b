using System;
using System.IO;

namespace SylaTra
{
    public class Logger
    {
        /// <summary>
        /// Null until Init opens a file, and set back to null by Close; Write, Path and ViewLog
        /// reopen through Init whenever it is null.
        /// </summary>
        private StreamWriter stream_;
        private string prefix_ = "Log";
        private string logName_ = string.Empty;
        private bool showExc = true;

        private void Init()
        {
            logName_ = "program_log.txt";

            string day = string.Empty;
            DateTimeOffset now = DateTimeOffset.Now;
            // One file per weekday, such as log.Mon.txt, so a log is kept for at most seven days;
            // because it is opened in append mode, next Monday's lines go on the end of this
            // Monday's file.
            switch (now.DayOfWeek)
            {
                case DayOfWeek.Sunday: day = "Sun"; break;
                case DayOfWeek.Monday: day = "Mon"; break;
                case DayOfWeek.Tuesday: day = "Tue"; break;
                case DayOfWeek.Wednesday: day = "Wed"; break;
                case DayOfWeek.Thursday: day = "Thu"; break;
                case DayOfWeek.Friday: day = "Fri"; break;
                case DayOfWeek.Saturday: day = "Sat"; break;
            }

            try
            {
                logName_ = Util.MyFolder() + "log." + day + ".txt";
                stream_ = new StreamWriter(logName_, append: true);
            }
            catch (Exception ex)
            {
            }

            // the current folder
            if (stream_ == null)
            {
                try
                {
                    logName_ = prefix_ + ".txt";
                    stream_ = new StreamWriter(logName_, append: true);
                }
                catch (Exception ex)
                {
                }
            }
        }

        internal static string Path()
        {
            if (Instance.stream_ == null)
            {
                Instance.Init();
            }
            // Flushing first means a reader of the returned file sees every line written so far.
            Logger.Flush();
            return Instance.logName_;
        }

        public void ViewLog()
        {
            try
            {
                if (stream_ == null)
                {
                    Init();
                }
                // Closing pushes buffered lines to disk; Init then reopens the same weekday file,
                // or a new one if the day has changed.
                Close();
                Init();
            }
            catch (Exception ex)
            {
            }
        }

        public void Debug(string str)
        {
        }

        public void Error(string str)
        {
            Write(Level.Error, str);
        }

        public void Info(string str)
        {
            Write(Level.Info, str);
        }
        public static void Inf(string str)
        {
            Logger.Instance.Write(Level.Info, str);
        }
        public static void De(string str)
        {
            Logger.Instance.Write(Level.Debug, str);
        }

        private void Write(Level level, string str)
        {
            try
            {
                // Each call retries opening while no file is open, so logging resumes once a file
                // can be created.
                if (stream_ == null)
                    Init();
                if (stream_ == null)
                    return;

                // Prefix is the wall-clock time and level name, for example 09:05:03.007 Info
                // followed by the message.
                stream_.Write(
                    string.Format("{0:00}", DateTime.Now.Hour) + ":" +
                    string.Format("{0:00}", DateTime.Now.Minute) + ":" +
                    string.Format("{0:00}", DateTime.Now.Second) + "." +
                    string.Format("{0:000}", DateTime.Now.Millisecond) +
                    " " + level.ToString() + " "
                );
                stream_.WriteLine(str);
            }
            catch (Exception ex)
            {
                if (showExc)
                {
                    showExc = false;
                }
            }     
        }

        public void Close()
        {
            if (stream_ == null)
                return;

            try
            {
                stream_.Close();
                // Clearing the field lets the next Write reopen the file through Init.
                stream_ = null;
            }
            catch (Exception ex)
            {
            }
        }

        internal static void Flush()
        {
            // Does not open a file, unlike Path and Write.
            if (Instance.stream_ == null)
                return;

            Instance.stream_.Flush();
        }

        public enum Level
        {
            Debug,
            Info,
            Error,
        }

        /// <summary>
        /// Shared instance used by the static helpers, so every caller writes to one stream.
        /// </summary>
        public static readonly Logger Instance = new Logger();
    }
}
