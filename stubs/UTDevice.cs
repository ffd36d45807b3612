// Stand-in for the host framework's device types (UT.Device): the creator interface and the base
// chain UTInstance -> UTBaseDevice -> UTLightDevice, with only the members the plug-in uses.
using System;
using System.IO.Ports;
using System.Xml;
using System.Xml.Linq;

using UT.CommonUtility;

namespace UT.Device
{
    public interface UTDeviceCreatorInterface
    {
        UTBaseDevice CreateInstance();
        void Dispose();
    }//end interface UTDeviceCreatorInterface

    //----------------------------------------------------------------
    public abstract class UTInstance
    {
        /// <summary>
        /// The settings element the host hands in: an XmlElement or an XElement.
        /// </summary>
        public object Element
        {
            get { return m_Element; }
            set { m_Element = value; }
        }

        public virtual void Dispose()
        {
        }

        protected abstract bool LoadSpecificAttribute(XmlElement pXmlElement);
        protected abstract bool UpdateSpecificAttribute(XmlElement pXmlElement);
        protected abstract bool LoadSpecificAttribute(XElement pXElement);
        protected abstract bool UpdateSpecificAttribute(XElement pXElement);

        protected object m_Element;
    }//end class UTInstance

    //----------------------------------------------------------------
    public abstract class UTBaseDevice : UTInstance
    {
        public delegate void DelegateOnMessage(string aMessage);

        public const string ELEMENT_SPECIFICATT_COMPORT = "ComPort";
        public const string ELEMENT_SPECIFICATT_BAUDRATE = "BaudRate";
        public const string ELEMENT_SPECIFICATT_PARITY = "Parity";
        public const string ELEMENT_SPECIFICATT_DATABITS = "DataBits";
        public const string ELEMENT_SPECIFICATT_STOPBITS = "StopBits";
        public const string ELEMENT_SPECIFICATT_READTIMEOUT = "ReadTimeOut";

        /// <summary>
        /// The host's response listener.
        /// </summary>
        public DelegateOnMessage OnResponse
        {
            get { return m_OnResponse; }
            set { m_OnResponse = value; }
        }

        /// <summary>
        /// The host's message listener.
        /// </summary>
        public DelegateOnMessage OnShowMessage
        {
            get { return m_OnShowMessage; }
            set { m_OnShowMessage = value; }
        }

        /// <summary>
        /// Opens the link: gives Connect()'s result.
        /// </summary>
        public virtual bool Initiate()
        {
            return Connect();
        }

        public virtual bool GetParameter(string aParameter, ref object aValue)
        {
            return false;
        }

        public virtual bool SetParameter(string aParameter, object aValue)
        {
            return false;
        }

        public abstract iSetupForm GetSetupForm();
        public abstract bool Connect();
        public abstract void DisConnect();
        public abstract void Clear();

        public abstract string PortName { get; set; }
        public abstract int BaudRate { get; set; }
        public abstract Parity Parity { get; set; }
        public abstract int DataBits { get; set; }
        public abstract StopBits StopBits { get; set; }
        public abstract int ReadTimeOut { get; set; }
        public abstract bool IsOpen { get; }

        protected string m_PortName;
        protected int m_BaudRate;
        protected int m_Parity;
        protected int m_DataBits;
        protected int m_StopBits;
        protected int m_ReadTimeout;
        protected DelegateOnMessage m_OnResponse;
        protected DelegateOnMessage m_OnShowMessage;
    }//end class UTBaseDevice

    //----------------------------------------------------------------
    public abstract class UTLightDevice : UTBaseDevice
    {
        public abstract void PowerOn(bool bOn);
        public abstract void SetLight(int iID, int iChannel, int iValue);
        public abstract void SetLut(int iIndex, int iID, int iChannel, int iValue);
        public abstract void GetLut(int iIndex);
    }//end class UTLightDevice
}//end namespace UT.Device
