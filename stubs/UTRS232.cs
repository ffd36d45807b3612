// Stand-in for the host framework's serial link (UT.Connect.UTRS232). It opens PortName as a file
// stream (a pseudo-terminal from stubs/controller.sh) and keeps the line settings as values only.
// Each reply line is reported through OnResponse from a reader thread; no line within ReadTimeOut
// ms after a Send calls OnTimeOut.
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace UT.Connect
{
    public class UTRS232
    {
        public delegate void DelegateOnNotify(string aMessage);

        public UTRS232()
        {
            m_Timer = new Timer(HandleTimer);
        }

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public int ReadTimeOut { get; set; }

        public DelegateOnNotify OnResponse;
        public DelegateOnNotify OnTimeOut;

        public bool IsOpen
        {
            get { return null != m_Reader; }
        }

        /// <summary>
        /// Throws when the port cannot be opened.
        /// </summary>
        public void Open()
        {
            FileStream reader = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            FileStream writer = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            lock (m_Lock)
            {
                m_Reader = reader;
                m_Writer = writer;
                m_Received.Length = 0;
            }
            Thread thread = new Thread(() => ReadLoop(reader));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Nothing read from the old stream is reported after this.
        /// </summary>
        public void Close()
        {
            lock (m_Lock)
            {
                if (null != m_Reader)
                {
                    m_Writer.Dispose();
                    m_Reader.Dispose();
                }
                m_Reader = null;
                m_Writer = null;
            }
        }

        public void Dispose()
        {
            Close();
            m_Timer.Dispose();
        }

        /// <summary>
        /// Drops what was received and not yet reported.
        /// </summary>
        public void Clear()
        {
            lock (m_Lock)
            {
                m_Received.Length = 0;
            }
        }

        /// <summary>
        /// Writes the text and returns at once; the reply comes through OnResponse or OnTimeOut.
        /// </summary>
        public void Send(string aText)
        {
            byte[] data = Encoding.ASCII.GetBytes(aText);
            m_Writer.Write(data, 0, data.Length);
            m_Writer.Flush();
            m_Timer.Change(ReadTimeOut, Timeout.Infinite);
        }

        private void ReadLoop(FileStream aReader)
        {
            byte[] buffer = new byte[256];
            while (true)
            {
                int count = 0;
                try
                {
                    count = aReader.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {//the stream was closed
                }
                string[] lines;
                lock (m_Lock)
                {
                    if (count <= 0 || aReader != m_Reader) return;
                    m_Received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    string text = m_Received.ToString();
                    int end = text.LastIndexOf('\n') + 1;
                    lines = text.Substring(0, end).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    m_Received.Remove(0, end);
                }
                foreach (string line in lines)
                {
                    m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
                    if (null != OnResponse) OnResponse(line.TrimEnd('\r'));
                }
            }
        }

        private void HandleTimer(object aState)
        {
            if (IsOpen && null != OnTimeOut)
            {
                OnTimeOut(string.Format("Time out: no reply from {0} within {1} ms", PortName, ReadTimeOut));
            }
        }

        private readonly object m_Lock = new object();
        private readonly StringBuilder m_Received = new StringBuilder();
        private readonly Timer m_Timer;
        private FileStream m_Reader;
        private FileStream m_Writer;
    }//end class UTRS232
}//end namespace UT.Connect
