/*
 * Checks the device's settings handling without opening a port. It covers creator defaults,
 * parameters by attribute name, the SpecificAtt round trip in both XmlElement and XElement form,
 * loads that stop at a missing attribute, and the setup window's Apply path. One test redirects
 * Console.Error to capture the log, so parallel execution is turned off for the assembly to keep
 * other tests' output out of that capture.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Xunit;

using UT.Device;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UT.Device.Tests
{
    public class SettingsTests
    {
        private static object Parameter(UTBaseDevice aDevice, string aName)
        {
            object value = null;
            // An unknown name returns false and fails the test here, before any value is compared.
            Assert.True(aDevice.GetParameter(aName, ref value));
            return value;
        }

        /// <summary>
        /// The same XML is given either as an XElement or as an XmlDocument's DocumentElement, so
        /// each theory runs once per element type the device accepts.
        /// </summary>
        private static object Element(string aXml, bool aXElement)
        {
            if (aXElement) return XElement.Parse(aXml);
            XmlDocument document = new XmlDocument();
            document.LoadXml(aXml);
            return document.DocumentElement;
        }

        [Fact]
        public void CreateInstanceGivesNewDeviceWithDefaults()
        {
            LightControlHighBrightCreator creator = new LightControlHighBrightCreator();
            UTBaseDevice first = creator.CreateInstance();
            UTBaseDevice second = creator.CreateInstance();

            Assert.IsType<UTLight_HighBright>(first);
            // Every CreateInstance call gives a separate device.
            Assert.NotSame(first, second);
            Assert.Equal("COM1", Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT));
            Assert.Equal(115200, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_BAUDRATE));
            // GetParameter returns parity and stop bits as plain ints, not enums, so the expected
            // enum values are cast. Parity.None is 0 and StopBits.One is 1.
            Assert.Equal((int)Parity.None, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_PARITY));
            Assert.Equal(8, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_DATABITS));
            Assert.Equal((int)StopBits.One, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_STOPBITS));
            Assert.Equal(1000, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_READTIMEOUT));
            first.Dispose();
            second.Dispose();
            creator.Dispose();
        }

        [Fact]
        public void ParametersByNameChangeFieldsAndUnknownNameGivesFalse()
        {
            UTLight_HighBright device = new UTLight_HighBright();
            Assert.True(device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT, "/dev/ttyS2"));
            // Numbers may come as text or as ints. "9600" is parsed to 9600.
            Assert.True(device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_BAUDRATE, "9600"));
            // Parity 2 maps to Parity.Even, since the enum runs None 0, Odd 1, Even 2.
            Assert.True(device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_PARITY, 2));
            Assert.True(device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_DATABITS, 7));
            // Stop bits 2 maps to StopBits.Two, since the enum runs None 0, One 1, Two 2.
            Assert.True(device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_STOPBITS, 2));
            Assert.True(device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_READTIMEOUT, "250"));

            Assert.Equal("/dev/ttyS2", Parameter(device, UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT));
            Assert.Equal(9600, device.BaudRate);
            Assert.Equal(Parity.Even, device.Parity);
            Assert.Equal(7, Parameter(device, UTBaseDevice.ELEMENT_SPECIFICATT_DATABITS));
            Assert.Equal(StopBits.Two, device.StopBits);
            Assert.Equal(250, Parameter(device, UTBaseDevice.ELEMENT_SPECIFICATT_READTIMEOUT));

            object value = null;
            Assert.False(device.GetParameter("Brightness", ref value));
            Assert.False(device.SetParameter("Brightness", 5));
            // Text that is not a number throws FormatException rather than returning false, unlike
            // an unknown name.
            Assert.Throws<FormatException>(() => device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_BAUDRATE, "fast"));
            device.Dispose();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SavedSettingsLoadBack(bool aXElement)
        {
            UTLight_HighBright source = new UTLight_HighBright();
            // Parity '1' loads as Parity.Odd.
            source.Element = Element("<Device><SpecificAtt ComPort='/dev/ttyS3' BaudRate='9600' Parity='1' DataBits='7' StopBits='2' ReadTimeOut='250' /></Device>", aXElement);
            source.LoadSetting();
            // Saving into an empty SpecificAtt and loading it into a fresh device shows that
            // SaveSetting writes every one of the six attributes.
            object saved = Element("<Device><SpecificAtt /></Device>", aXElement);
            source.Element = saved;
            source.SaveSetting();

            UTLight_HighBright loaded = new UTLight_HighBright();
            loaded.Element = saved;
            loaded.LoadSetting();
            Assert.Equal("/dev/ttyS3", loaded.PortName);
            Assert.Equal(9600, loaded.BaudRate);
            Assert.Equal(Parity.Odd, loaded.Parity);
            Assert.Equal(7, loaded.DataBits);
            Assert.Equal(StopBits.Two, loaded.StopBits);
            Assert.Equal(250, loaded.ReadTimeOut);
            source.Dispose();
            loaded.Dispose();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadWithMissingNumberIsLoggedAndKeepsFieldsReadBefore(bool aXElement)
        {
            UTLight_HighBright device = new UTLight_HighBright();
            // Parity, StopBits and ReadTimeOut are missing. Loading stops at Parity, the first
            // missing number, which comes after BaudRate. So DataBits='7' is never read and keeps
            // its default 8, and ReadTimeOut keeps 1000.
            device.Element = Element("<Device><SpecificAtt ComPort='/dev/ttyS4' BaudRate='9600' DataBits='7' /></Device>", aXElement);
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            // The log is written to Console.Error, and the finally block restores the writer so
            // later output is not swallowed even if LoadSetting throws.
            Console.SetError(log);
            try
            {
                device.LoadSetting();
            }
            finally
            {
                Console.SetError(error);
            }

            // Expects one ERROR line from the failed load rather than an exception reaching the
            // test.
            Assert.StartsWith("ERROR: ", log.ToString());
            Assert.Equal("/dev/ttyS4", device.PortName);
            Assert.Equal(9600, device.BaudRate);
            Assert.Equal(8, device.DataBits);
            Assert.Equal(1000, device.ReadTimeOut);
            device.Dispose();
        }

        [Fact]
        public void SetupFormShowsCurrentValuesAndApplyReachesDeviceAndElement()
        {
            UTLight_HighBright device = new UTLight_HighBright();
            XmlElement element = (XmlElement)Element("<Device><SpecificAtt /></Device>", false);
            device.Element = element;
            // The port is set before the window exists, so the value shown must come from the
            // device when the form loads.
            device.SetParameter(UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT, "/dev/ttyS5");

            Form form = (Form)device.GetSetupForm();
            // Show raises Load, which fills the boxes from the device.
            form.Show();
            Assert.Equal("/dev/ttyS5", form.Controls[UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT].Text);
            form.Controls[UTBaseDevice.ELEMENT_SPECIFICATT_BAUDRATE].Text = "57600";
            ((Button)form.Controls["Apply"]).PerformClick();
            form.Close();

            Assert.Equal(57600, device.BaudRate);
            XmlElement specificAtt = (XmlElement)element.SelectSingleNode("SpecificAtt");
            Assert.Equal("57600", specificAtt.GetAttribute(UTBaseDevice.ELEMENT_SPECIFICATT_BAUDRATE));
            // ComPort is saved too, so Apply writes every box, not just the edited one.
            Assert.Equal("/dev/ttyS5", specificAtt.GetAttribute(UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT));
            device.Dispose();
        }
    }//end class SettingsTests
}//end namespace UT.Device.Tests
