/*
 * Runs UTLight_HighBright over real pseudo-terminals. Each test starts a socat process that links
 * a pty in a temporary folder to a command, then points a device at that link. OnResponse and
 * OnShowMessage feed two lists that the tests poll. An echoing controller (cat) returns every
 * command as its reply, while one that discards its input exercises the timeout path. xUnit makes
 * a new instance per test, so lists, folder and controllers belong to one test, and Dispose kills
 * the processes and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

using UT.Device;

namespace UT.Device.Tests
{
    /// <summary>
    /// Runs the device against controllers started with socat on pseudo-terminals in a temporary folder.
    /// </summary>
    public class SerialTests : IDisposable
    {
        private string StartController(string aCommand)
        {
            Directory.CreateDirectory(m_Folder);
            // The link name comes from the controller count, giving tty0, then tty1, and so on, so
            // it is unique within the test.
            string link = Path.Combine(m_Folder, "tty" + m_Controllers.Count);
            // raw passes bytes unchanged, and echo=0 keeps the terminal from echoing the device's
            // own writes back to its reader.
            ProcessStartInfo info = new ProcessStartInfo("socat", "pty,link=" + link + ",raw,echo=0 \"" + aCommand + "\"");
            info.UseShellExecute = false;
            m_Controllers.Add(Process.Start(info));
            // Waits at most 100 × 50 ms = 5 s for socat to create the link. If the link never
            // appears, the path is still returned and opening it fails later.
            for (int i = 0; i < 100 && !File.Exists(link); i++) Thread.Sleep(50);
            return link;
        }

        private UTLight_HighBright CreateDevice(string aPortName, int aReadTimeout)
        {
            UTLight_HighBright device = (UTLight_HighBright)new LightControlHighBrightCreator().CreateInstance();
            device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT, aPortName);
            device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_READTIMEOUT, aReadTimeout);
            // Listeners are called from the reader thread or the timer thread, so the lists are
            // locked against the polling test thread.
            device.OnResponse = delegate (string aMessage) { lock (m_Responses) m_Responses.Add(aMessage); };
            device.OnShowMessage = delegate (string aMessage) { lock (m_Messages) m_Messages.Add(aMessage); };
            return device;
        }

        private static void WaitFor(List<string> aList, int aCount)
        {
            // Polls for up to 200 × 25 ms = 5 s and then returns quietly, leaving the following
            // assert to report the shortfall.
            for (int i = 0; i < 200; i++)
            {
                lock (aList) if (aList.Count >= aCount) return;
                Thread.Sleep(25);
            }
        }

        [Fact]
        public void ReplyToSetLightReachesResponseListener()
        {
            UTLight_HighBright device = CreateDevice(StartController("EXEC:cat"), 1000);
            Assert.True(device.Initiate());
            device.SetLight(0, 2, 150);
            WaitFor(m_Responses, 1);
            // cat echoes what it reads, so the reply is the command the device wrote, less its
            // line ending. For channel 2 and value 150, that command is "2,150".
            Assert.Equal(new[] { "2,150" }, m_Responses);
            device.Dispose();
        }

        [Fact]
        public void SilentControllerGivesNoReadAndTimeoutMessage()
        {
            UTLight_HighBright device = CreateDevice(StartController("SYSTEM:cat >/dev/null"), 200);
            Assert.True(device.Initiate());
            device.SetLight(0, 1, 10);
            WaitFor(m_Messages, 1);
            // Nothing comes back within 200 ms, so the device reports "No Read" as its response
            // and passes the timeout text on as a message naming the timeout in ms.
            Assert.Equal(new[] { "No Read" }, m_Responses);
            Assert.Single(m_Messages);
            Assert.Contains("200 ms", m_Messages[0]);
            device.Dispose();
        }

        [Fact]
        public void InitiateOnMissingPortFails()
        {
            UTLight_HighBright device = CreateDevice(Path.Combine(m_Folder, "missing"), 200);
            // Opening a path that does not exist throws inside Initiate. The device reports
            // "Reader initial fail" and stays closed instead of throwing.
            Assert.False(device.Initiate());
            Assert.False(device.IsOpen);
            Assert.Equal(new[] { "Reader initial fail" }, m_Messages);
            device.Dispose();
        }

        [Fact]
        public void PortByPropertyThenDisConnectStopsSendsAndDisposeCloses()
        {
            string link = StartController("EXEC:cat");
            UTLight_HighBright device = CreateDevice("COM1", 1000);
            // The port set through the property replaces the "COM1" given by name, and Connect
            // opens the replaced port.
            device.PortName = link;
            Assert.True(device.Connect());
            Assert.True(device.Initiate());
            device.DisConnect();
            Assert.False(device.IsOpen);
            device.SetLight(0, 3, 30);
            // Gives any reply 300 ms to arrive. An empty list shows SetLight sent nothing after
            // DisConnect.
            Thread.Sleep(300);
            Assert.Empty(m_Responses);

            Assert.True(device.Connect());
            // Dispose on an open link must leave IsOpen false.
            device.Dispose();
            Assert.False(device.IsOpen);
        }

        [Fact]
        public void SetLightWaitsOnlyForAnAwaitedReply()
        {
            UTLight_HighBright device = CreateDevice(StartController("EXEC:cat"), 3000);
            Assert.True(device.Initiate());
            Stopwatch watch = Stopwatch.StartNew();
            device.SetLight(0, 1, 10);
            device.SetLight(0, 2, 20);
            device.SetLight(0, 3, 30);
            WaitFor(m_Responses, 3);
            watch.Stop();
            Assert.Equal(new[] { "1,10", "2,20", "3,30" }, m_Responses);
            // If each of the three calls sat out the 3000 ms timeout, the total would be at least
            // 9 s. Finishing under 3000 ms shows the calls do not wait out the timeout once
            // replies arrive.
            Assert.True(watch.ElapsedMilliseconds < device.ReadTimeOut, watch.ElapsedMilliseconds + " ms");
            device.Dispose();
        }

        public void Dispose()
        {
            foreach (Process controller in m_Controllers)
            {
                // Kill, then WaitForExit, so socat has removed its pty before the folder is
                // deleted.
                controller.Kill();
                controller.WaitForExit();
            }
            if (Directory.Exists(m_Folder)) Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// A random name per instance keeps tests apart from each other and from earlier runs.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<Process> m_Controllers = new List<Process>();
        private readonly List<string> m_Responses = new List<string>();
        private readonly List<string> m_Messages = new List<string>();
    }//end class SerialTests
}//end namespace UT.Device.Tests
