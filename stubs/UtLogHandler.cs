// Stand-in for the host framework's log (UT.Diagnostics): each entry is one line on standard error.
using System;

namespace UT.Diagnostics
{
    public enum LOG_TYPE
    {
        ERROR
    }

    public class UtException : Exception
    {
        public UtException(string aMessage)
            : base(aMessage)
        {
        }
    }//end class UtException

    public class UtLogHandler
    {
        public static UtLogHandler Instance()
        {
            return m_Instance;
        }

        public void HandleWarning(UtException aException)
        {
            Write("WARNING", aException.Message);
        }

        public void HandleLog(LOG_TYPE aType, UtException aException)
        {
            Write(aType.ToString(), aException.Message);
        }

        public void HandleMessage(string aMessage)
        {
            Write("MESSAGE", aMessage);
        }

        private void Write(string aKind, string aText)
        {
            Console.Error.WriteLine(aKind + ": " + aText.Replace("\r", "").Replace('\n', ' '));
        }

        private static readonly UtLogHandler m_Instance = new UtLogHandler();
    }//end class UtLogHandler
}//end namespace UT.Diagnostics
