/*
 * Record of one logged exception: timestamp, message, target site, stack trace and a first-chance
 * flag, all settable. The parameterless constructor leaves every field unset. The other two stamp
 * TimeStamp from the current UTC time, formatted with the pattern from a.xt.똜또() under the
 * invariant culture, so the text does not vary with the machine's locale.
 */
using System;
using System.Globalization;

namespace Models
{
    public class ExceptionMessage
    {
        private string timeStamp;
        public string TimeStamp
        {
            get { return this.timeStamp; }
            set { this.timeStamp = value; }
        }

        private string message;
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        private string targetSite;
        public string TargetSite
        {
            get { return this.targetSite; }
            set { this.targetSite = value; }
        }

        private string stackTrace;
        public string StackTrace
        {
            get { return this.stackTrace; }
            set { this.stackTrace = value; }
        }

        /// <summary>
        /// False unless set directly or passed to the three-argument constructor.
        /// </summary>
        private bool isFirstChanceException;

        public bool IsFirstChanceException
        {
            get { return isFirstChanceException; }
            set { isFirstChanceException = value; }
        }

        /// <summary>
        /// Leaves TimeStamp and every other property null, so anything needing a time must set it.
        /// </summary>
        public ExceptionMessage() { }

        /// <summary>
        /// Sets only TimeStamp and Message; TargetSite and StackTrace stay null.
        /// </summary>
        public ExceptionMessage(string message)
        {
            TimeStamp = DateTime.UtcNow.ToString(a.xt.똜또(), CultureInfo.InvariantCulture);
            Message = message;
        }

        public ExceptionMessage(string targetSite, string message, string stackTrace, bool isFirstChanceException = false)
        {
            TargetSite = targetSite;
            Message = message;
            StackTrace = stackTrace;

            TimeStamp = DateTime.UtcNow.ToString(a.xt.똜또(), CultureInfo.InvariantCulture);
            IsFirstChanceException = isFirstChanceException;
        }
    }
}
