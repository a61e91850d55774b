/*
 * Two exception types: one whose message embeds the given date's text, and one that passes a
 * caller's message through.
 */
using System;

namespace lordetra.Exceptions
{
    public class DateLockException : SefException
    {
        /// <summary>
        /// date.ToString() runs in the base call, so a null date throws NullReferenceException
        /// here.
        /// </summary>
        public DateLockException(object date)
            : base("Sistem tarihiniz geri. En erken yapabileceğiniz işlemin tarihi "+date.ToString()+" olmalıdır.")
        { 

        }
    }

    public class TableNotOccupiedException : System.ApplicationException
    {
        public TableNotOccupiedException(string msg)
            : base(msg)
        {
        }
    }
}
