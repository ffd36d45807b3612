/*
 * Implements UTDeviceCreatorInterface as a factory whose CreateInstance returns a new, separate
 * UTLight_HighBright on every call; the constructor and Dispose do nothing, and the finalizer only
 * calls that empty Dispose.
 */
using System;
using System.Windows.Forms;
using UT.Diagnostics;
using UT.CommonUtility;
using System.Runtime.InteropServices;

namespace UT.Device
{
    //------------------------------------------------------------------------------
    [Guid("76306A34-84D1-4491-A816-E83BEC9F3ECB")]

    public class LightControlHighBrightCreator : UTDeviceCreatorInterface
    {
        public LightControlHighBrightCreator()
        {
        }

        public void Dispose()
        {
        }

        ~LightControlHighBrightCreator()
        {
            Dispose();
        }

        public UTBaseDevice CreateInstance()
        {
            return new UTLight_HighBright();
        }
    }//end class LightControlHighBrightCreator
}//end namespace UT.Device
