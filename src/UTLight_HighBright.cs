/*
 * Drives a light controller over a serial link through a UTRS232 wrapper. The constructor sets
 * default port settings, builds the wrapper, a wait handle and a settings form, then loads any
 * saved settings from the "SpecificAtt" child of m_Element. Initiate copies the cached settings
 * onto the wrapper and hooks its response and time-out callbacks, and Connect opens the port.
 * SetLight then writes one "channel,value" line per call, pacing each send on the reply to the
 * previous one. Get/SetParameter, the XML load/update methods and the properties all read and
 * write the same six cached fields.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

using UT.CommonUtility;
using UT.Diagnostics;
using UT.Connect;

namespace UT.Device
{
    //----------------------------------------------------------------
    public class UTLight_HighBright : UTLightDevice
    {
        #region Constructor and Destructor
        public UTLight_HighBright()
            : base()
        {
            // Starting as true means the very first SetLight does not wait for a reply.
            m_bSendEnd = true;
            // Defaults that stay in force until LoadSetting, SetParameter or a property setter
            // replaces them.
            base.m_PortName = "COM1";
            base.m_BaudRate = 115200;
            base.m_Parity = (int)Parity.None;
            base.m_DataBits = 8;
            base.m_StopBits = (int)StopBits.One;
            base.m_ReadTimeout = 1000;

            // The wrapper gets these settings only when Initiate copies them onto it.
            m_SerialPort = new UTRS232();
            // AutoReset means each Set releases one wait and then clears itself, so one reply
            // unblocks exactly one SetLight.
            m_WaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            m_SettingForm = new LightSettingForm(this);
            // Applying the form runs SaveSetting, which collects the form's values and writes the
            // fields back into the XML.
            m_SettingForm.OnApplySetting = new LightSettingForm.DelegateOnApplySetting(SaveSetting);

            // Runs after the form exists so that LoadSetting can refresh it with the loaded
            // values.
            LoadSetting();
        }

        ~UTLight_HighBright()
        {
            Dispose();
        }

        public override void Dispose()
        {
            m_WaitHandle.Dispose();
            if (null != m_SerialPort)
            {
                m_SerialPort.Close();
                m_SerialPort.Dispose();
            }

            base.Dispose();
        }
        #endregion

        #region override methods of UTBaseDevice
        /// <summary>
        /// Recreates the wrapper if it was dropped, copies the six cached settings onto it (Parity
        /// and StopBits cast back from their int codes), installs the callbacks, and returns
        /// whatever base.Initiate returns.
        /// </summary>
        public override bool Initiate()
        {
            bool bResult = false;

            if (null == m_SerialPort)
            {
                m_SerialPort = new UTRS232();
            }

            if (null != m_SerialPort)
            {
                m_SerialPort.PortName = m_PortName;
                m_SerialPort.BaudRate = m_BaudRate;
                m_SerialPort.Parity = (Parity)m_Parity;
                m_SerialPort.DataBits = m_DataBits;
                m_SerialPort.StopBits = (StopBits)m_StopBits;
                m_SerialPort.ReadTimeOut = m_ReadTimeout;

                // Replies go to HandleOnResponse, which releases a waiting SetLight; time-outs go
                // to HandleOnTimeOut, which does not.
                m_SerialPort.OnResponse = new UTRS232.DelegateOnNotify(HandleOnResponse);
                m_SerialPort.OnTimeOut = new UTRS232.DelegateOnNotify(HandleOnTimeOut);

                // The port is not opened here; Connect does that.
                bResult = base.Initiate();
                if (!bResult)
                {//初始化失败
                    UtLogHandler.Instance().HandleWarning(new UtException("Reader initial fail"));
                    if (null != m_OnShowMessage)
                        m_OnShowMessage("Reader initial fail");
                }
            }//end if m_SerialPort is not null

            return bResult;
        }//end Initiate

        /// <summary>
        /// Each of the six keys returns its cached field: the port name as a string and the rest as
        /// ints, so Parity and StopBits come back as their enum codes. Any other key is passed to
        /// the base class, whose result is returned.
        /// </summary>
        public override bool GetParameter(string aParameter, ref object aValue)
        {//获取属性参数值
            if (aParameter == ELEMENT_SPECIFICATT_COMPORT)
            {
                aValue = m_PortName;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_BAUDRATE)
            {
                aValue = m_BaudRate;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_PARITY)
            {
                aValue = m_Parity;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_DATABITS)
            {
                aValue = m_DataBits;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_STOPBITS)
            {
                aValue = m_StopBits;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_READTIMEOUT)
            {
                aValue = m_ReadTimeout;
                return true;
            }
            return base.GetParameter(aParameter, ref aValue);
        }//end GetParameter

        /// <summary>
        /// XmlElement is checked before XElement, and the "SpecificAtt" child is read, the one that
        /// SaveSetting writes to.
        /// </summary>
        public void LoadSetting()
        {
            // With no element, nothing is loaded and the current values stay; the form is still
            // refreshed below.
            if (null != m_Element)
            {
                XmlElement xmlElement = m_Element as XmlElement;
                if (null != xmlElement)
                {
                    // If there is no "SpecificAtt" child, null is passed on, LoadSpecificAttribute
                    // returns false and no field changes.
                    LoadSpecificAttribute(xmlElement.SelectSingleNode("SpecificAtt") as XmlElement);
                }
                else
                {
                    XElement xElement = m_Element as XElement;
                    if (null != xElement)
                    {
                        LoadSpecificAttribute(xElement.Element("SpecificAtt"));
                    }
                }

            }
            if (null != m_SettingForm)
            {
                m_SettingForm.RefleshParameter();
            }
        }
        public void SaveSetting()
        {
            if (null != m_SettingForm)
            {
                // CollectionParameter runs first, so the XML receives whatever the fields hold
                // after the form has been collected.
                m_SettingForm.CollectionParameter();
            }
            if (null != m_Element)
            {
                XmlElement xmlElement = m_Element as XmlElement;
                if (null != xmlElement)
                {
                    // If the "SpecificAtt" child is absent, nothing is written and the child is
                    // not created.
                    xmlElement = xmlElement.SelectSingleNode("SpecificAtt") as XmlElement;
                    UpdateSpecificAttribute(xmlElement);
                }
                else
                {
                    XElement xElement = m_Element as XElement;
                    if (null != xElement)
                    {
                        UpdateSpecificAttribute(xElement.Element("SpecificAtt"));
                    }
                }
            }
        }
        /// <summary>
        /// Only the cached field changes, not the open port; the value reaches the port at the next
        /// Initiate. Convert.ToInt32 has no catch here, so a non-numeric value throws to the
        /// caller.
        /// </summary>
        public override bool SetParameter(string aParameter, object aValue)
        {//设置属性参数值
            if (aParameter == ELEMENT_SPECIFICATT_COMPORT)
            {
                m_PortName = Convert.ToString(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_BAUDRATE)
            {
                m_BaudRate = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_PARITY)
            {
                m_Parity = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_DATABITS)
            {
                m_DataBits = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_STOPBITS)
            {
                m_StopBits = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_READTIMEOUT)
            {
                m_ReadTimeout = Convert.ToInt32(aValue);
                return true;
            }
            return base.SetParameter(aParameter, aValue);
        }//end SetParameter

        public override iSetupForm GetSetupForm()
        {
            // The form is created lazily only if it has been cleared; the constructor normally
            // creates it.
            if (null == m_SettingForm) m_SettingForm = new LightSettingForm(this);
            return m_SettingForm;
        }//end GetSetupForm
        #endregion

        #region override methods of UTLightControl
        /// <summary>
        /// Returns true at once if the port is already open; otherwise it opens and clears the port
        /// and reports IsOpen. An exception from Open is logged as a warning and false is returned,
        /// as it is when there is no wrapper.
        /// </summary>
        public override bool Connect()
        {//连接
            bool bReturn = false;
            if (m_SerialPort != null)
            {
                if (m_SerialPort.IsOpen)
                {
                    bReturn = true;
                }
                else
                {
                    try
                    {
                        m_SerialPort.Open();
                        // Clear is reached only after Open succeeds; if Open throws, it is
                        // skipped.
                        Clear();
                        bReturn = m_SerialPort.IsOpen;
                    }
                    catch (Exception exp)
                    {
                        UtLogHandler.Instance().HandleWarning(new UtException(exp.GetBaseException().ToString()));
                    }
                }
            }
            return bReturn;
        }//end Connect

        public override void DisConnect()
        {//断开连接
            // Closing leaves the wrapper in place, so a later Connect can reopen it.
            if (m_SerialPort.IsOpen)
            {
                m_SerialPort.Close();
            }
        }//end DisConnect

        public override void Clear()
        {//清除缓冲区数据
            if (null != m_SerialPort)
            {
                m_SerialPort.Clear();
            }
        }//end Clear

        public override void PowerOn(bool bOn)
        {
        }

        /// <summary>
        /// 设置Light
        /// </summary>
        public override void SetLight(int iID, int iChannel, int iValue)
        {
            // If there is no wrapper or the port is closed, the call does nothing and gives no
            // error. iID is not used in the message.
            if (m_SerialPort != null)
            {
                if (m_SerialPort.IsOpen)
                {
                    // If the previous send has finished, the wait skips (and drops a stale signal).
                    // Otherwise it waits up to m_ReadTimeout ms until HandleOnResponse sets the handle.
                    m_WaitHandle.WaitOne(m_bSendEnd ? 0 : m_ReadTimeout);
                    // Cleared before sending, so the next call waits for this send's reply. The
                    // wait's result is ignored: if no reply comes within m_ReadTimeout, the next
                    // line is sent anyway.
                    m_bSendEnd = false;

                    // The lock keeps concurrent Send calls on this port object from overlapping.
                    lock (m_SerialPort)
                    {
                        // For example, SetLight(0, 2, 128) sends "2,128\r\n".
                        m_SerialPort.Send(string.Format("{0},{1}\r\n", iChannel, iValue));
                    }
                }
            }
        }//end SetLight

        public override void SetLut(int iIndex, int iID, int iChannel, int iValue)
        {
           // This device has no lookup-table support, so SetLut and GetLut return at once.
           return;
        }
        public override void GetLut(int iIndex)
        {
            return;
        }
        #endregion

        #region override virtual methods of UTInstance
        /// <summary>
        /// A missing or non-numeric attribute makes Convert.ToInt32 throw. The exception is logged
        /// as an error and false is returned, but the fields assigned before it keep their new
        /// values. For example, if only the parity attribute is missing, the port name and baud
        /// rate change while parity and the fields after it keep their old values.
        /// </summary>
        protected override bool LoadSpecificAttribute(XmlElement pXmlElement)
        {//载入特别属性
            bool bResult = false;
            if (null != pXmlElement)
            {
                try
                {
                    m_PortName = pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_COMPORT);
                    m_BaudRate = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_BAUDRATE));
                    m_Parity = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_PARITY));
                    m_DataBits = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_DATABITS));
                    m_StopBits = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_STOPBITS));
                    m_ReadTimeout = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_READTIMEOUT));
                    bResult = true;
                }
                catch (Exception exp)
                {
                    UtLogHandler.Instance().HandleLog(LOG_TYPE.ERROR, new UtException(exp.GetBaseException().ToString()));
                }
            }//end if pXmlElement

            return bResult;
        }//end LoadSpecificAttribute

        /// <summary>
        /// Overwrites all six attributes with the cached values as strings; returns false only when
        /// the element is null.
        /// </summary>
        protected override bool UpdateSpecificAttribute(XmlElement pXmlElement)
        {//更新特别属性
            bool bResult = false;
            if (null != pXmlElement)
            {
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_COMPORT, m_PortName);
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_BAUDRATE, m_BaudRate.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_PARITY, m_Parity.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_DATABITS, m_DataBits.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_STOPBITS, m_StopBits.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_READTIMEOUT, m_ReadTimeout.ToString());
                bResult = true;
            }//end if pXmlElement
            return bResult;
        }
        /// <summary>
        /// 指定特性项获取特性值  
        /// </summary>
        protected override bool LoadSpecificAttribute(XElement pXElement)
        {//载入特别属性
            bool bResult = false;
            if (null != pXElement)
            {
                try
                {
                    m_PortName = pXElement.Attribute(ELEMENT_SPECIFICATT_COMPORT).Value;
                    m_BaudRate = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_BAUDRATE).Value);
                    m_Parity = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_PARITY).Value);
                    m_DataBits = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_DATABITS).Value);
                    m_StopBits = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_STOPBITS).Value);
                    m_ReadTimeout = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_READTIMEOUT).Value);
                    bResult = true;
                }
                catch (Exception exp)
                {
                    UtLogHandler.Instance().HandleLog(LOG_TYPE.ERROR, new UtException(exp.GetBaseException().ToString()));
                }
            }//end if pXElement

            return bResult;
        }//end LoadSpecificAttribute

        protected override bool UpdateSpecificAttribute(XElement pXElement)
        {//更新特别属性
            bool bResult = false;
            if (null != pXElement)
            {
                // SetAttributeValue removes the attribute when the value is null, so a null port
                // name drops the attribute. The int values are stored as their string form.
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_COMPORT, m_PortName);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_BAUDRATE, m_BaudRate);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_PARITY, m_Parity);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_DATABITS, m_DataBits);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_STOPBITS, m_StopBits);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_READTIMEOUT, m_ReadTimeout);
                bResult = true;
            }
            return bResult;
        }
        #endregion

        #region Event handle
        /// <summary>
        /// Runs on whatever thread UTRS232 raises it on. The flag is set before the handle, so
        /// after the wait returns, the flag already reads as finished. The reply is then passed on
        /// unchanged to m_OnResponse.
        /// </summary>
        private void HandleOnResponse(string aMessage)
        {
            m_bSendEnd = true;
            m_WaitHandle.Set();
            if (null != m_OnResponse) m_OnResponse(aMessage);
        }
        /// <summary>
        /// Neither the flag nor the handle is touched here, so after a lost reply the next SetLight
        /// still waits the full m_ReadTimeout (1000 ms by default) before it sends. Response
        /// listeners get "No Read", and message listeners get the wrapper's own text.
        /// </summary>
        private void HandleOnTimeOut(string aMessage)
        {
            UtLogHandler.Instance().HandleMessage("time out");
            if (null != m_OnResponse) m_OnResponse("No Read");
            if (null != m_OnShowMessage) m_OnShowMessage(aMessage);
        }
        #endregion



        #region retrive Project and Reader information
        /// <summary>
        /// Each setter pushes the value to the wrapper at once and also caches it, so a later
        /// Initiate reapplies the same value. Unlike SetParameter, the setters require m_SerialPort
        /// to be present.
        /// </summary>
        public override string PortName
        {
            get
            {
                return m_PortName;
            }
            set
            {
                m_SerialPort.PortName = value;
                m_PortName = value;
            }
        }

        public override int BaudRate
        {
            get
            {
                return m_BaudRate;
            }
            set
            {
                m_SerialPort.BaudRate = value;
                m_BaudRate = value;
            }
        }

        /// <summary>
        /// Parity is cached as its int code, which is the form the XML attributes and GetParameter
        /// use.
        /// </summary>
        public override Parity Parity
        {
            get
            {
                return (Parity)m_Parity;
            }
            set
            {
                m_SerialPort.Parity = value;
                m_Parity = (int)value;
            }
        }
        public override int DataBits
        {
            get
            {
                return m_DataBits;
            }
            set
            {
                m_SerialPort.DataBits = value;
                m_DataBits = value;
            }
        }

        /// <summary>
        /// StopBits is likewise cached as an int code and cast back to the enum on read.
        /// </summary>
        public override StopBits StopBits
        {
            get
            {
                return (StopBits)m_StopBits;
            }
            set
            {
                m_SerialPort.StopBits = value;
                m_StopBits = (int)value;
            }
        }

        public override int ReadTimeOut
        {
            get
            {
                return m_ReadTimeout;
            }
            set
            {
                m_SerialPort.ReadTimeOut = value;
                m_ReadTimeout = value;
            }
        }
        public override bool IsOpen
        {
            get
            {
                // Reads the wrapper's live state rather than a cached value.
                return m_SerialPort.IsOpen;
            }
        }
        #endregion



        #region Data members

        /// <summary>
        /// This is true when no reply is still awaited. It is set by SetLight and HandleOnResponse
        /// without a lock; volatile, so each thread reads the latest value.
        /// </summary>
        private volatile bool m_bSendEnd;

        private UTRS232 m_SerialPort;
        /// <summary>
        /// Set by HandleOnResponse and waited on by SetLight to pace one send per reply.
        /// </summary>
        private EventWaitHandle m_WaitHandle;
        /// <summary>
        /// Settings form bound to this device; its apply callback is SaveSetting.
        /// </summary>
        private LightSettingForm m_SettingForm;

        #endregion
    }
}
