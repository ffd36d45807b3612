using System.IO.Ports;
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
            Assert.True(aDevice.GetParameter(aName, ref value));
            return value;
        }

        [Fact]
        public void CreateInstanceGivesNewDeviceWithDefaults()
        {
            LightControlHighBrightCreator creator = new LightControlHighBrightCreator();
            UTBaseDevice first = creator.CreateInstance();
            UTBaseDevice second = creator.CreateInstance();

            Assert.IsType<UTLight_HighBright>(first);
            Assert.NotSame(first, second);
            Assert.Equal("COM1", Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT));
            Assert.Equal(115200, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_BAUDRATE));
            Assert.Equal((int)Parity.None, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_PARITY));
            Assert.Equal(8, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_DATABITS));
            Assert.Equal((int)StopBits.One, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_STOPBITS));
            Assert.Equal(1000, Parameter(first, UTBaseDevice.ELEMENT_SPECIFICATT_READTIMEOUT));
            first.Dispose();
            second.Dispose();
            creator.Dispose();
        }
    }//end class SettingsTests
}//end namespace UT.Device.Tests
