// The host program's part, and no more: creates the device through the creator, hands it the
// settings element, listens on it, then sends "channel value" lines from standard input as SetLight
// commands; with "setup" it opens the settings window instead and saves the file after it closes.
using System;
using System.Threading;
using System.Xml;

namespace UT.Device
{
    public static class Example
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe SETTINGS.xml [setup]");
                return 2;
            }
            XmlDocument document = new XmlDocument();
            document.Load(args[0]);

            LightControlHighBrightCreator creator = new LightControlHighBrightCreator();
            UTLight_HighBright device = (UTLight_HighBright)creator.CreateInstance();
            device.Element = document.DocumentElement;
            device.OnResponse = delegate (string aMessage) { Console.WriteLine("response: " + aMessage); };
            device.OnShowMessage = delegate (string aMessage) { Console.WriteLine("message: " + aMessage); };
            device.LoadSetting();

            int result = 0;
            if (args.Length > 1 && args[1] == "setup")
            {
                device.GetSetupForm().ShowDialog();
                document.Save(args[0]);
            }
            else if (device.Initiate())
            {
                string line;
                while (null != (line = Console.ReadLine()))
                {
                    string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (2 == parts.Length) device.SetLight(0, int.Parse(parts[0]), int.Parse(parts[1]));
                }
                // Gives the last command its reply or its timeout before the link is closed.
                Thread.Sleep(device.ReadTimeOut + 200);
            }
            else
            {
                result = 1;
            }

            device.Dispose();
            creator.Dispose();
            return result;
        }
    }//end class Example
}//end namespace UT.Device
