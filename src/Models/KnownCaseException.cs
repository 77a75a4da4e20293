/*
 * Holds a list of ExceptionMessage entries, null until assigned and shared by reference.
 */
using System.Collections.Generic;

namespace Models
{
    public class KnownCaseException
    {
        private List<ExceptionMessage> exceptionMessages;
        public List<ExceptionMessage> ExceptionMessages
        {
            get { return this.exceptionMessages; }
            set { this.exceptionMessages = value; }
        }
    }
}
