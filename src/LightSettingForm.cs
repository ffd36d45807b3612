/*
 * Builds a settings window with one labelled text box per serial-port attribute. When the form
 * loads, it fills the boxes from the device through GetParameter. CollectionParameter writes every
 * box back through SetParameter. The Apply button only raises OnApplySetting, so the delegate's
 * owner decides when values are collected and saved.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using UT.CommonUtility;

namespace UT.Device
{
    //----------------------------------------------------------------
    /// <summary>
    /// 设置窗口: one text box for each port setting, named by its attribute name.
    /// </summary>
    public class LightSettingForm : Form, iSetupForm
    {
        public delegate void DelegateOnApplySetting();

        public LightSettingForm(UTLight_HighBright aDevice)
        {
            m_Device = aDevice;
            Text = "Light Setting";
            // Height grows by 28 pixels per row. With the six names that gives 40 + 28 × 6 = 208,
            // which leaves a row below the last box for the Apply button.
            ClientSize = new Size(240, 40 + 28 * PARAMETER_NAMES.Length);

            m_TextBoxes = new TextBox[PARAMETER_NAMES.Length];
            for (int i = 0; i < PARAMETER_NAMES.Length; i++)
            {
                Controls.Add(new Label { Text = PARAMETER_NAMES[i], Location = new Point(10, 13 + 28 * i), AutoSize = true });
                // The box is named by its attribute name, so callers can find it with
                // Controls[name], as the settings tests do.
                m_TextBoxes[i] = new TextBox { Name = PARAMETER_NAMES[i], Location = new Point(110, 10 + 28 * i), Width = 120 };
                Controls.Add(m_TextBoxes[i]);
            }

            Button applyButton = new Button { Name = "Apply", Text = "Apply", Location = new Point(155, 10 + 28 * PARAMETER_NAMES.Length) };
            applyButton.Click += delegate
            {
                // Apply does nothing on its own. With no listener assigned, a click has no effect.
                if (null != OnApplySetting) OnApplySetting();
            };
            Controls.Add(applyButton);
        }

        /// <summary>
        /// 显示设备当前参数
        /// </summary>
        public void RefleshParameter()
        {
            for (int i = 0; i < PARAMETER_NAMES.Length; i++)
            {
                object value = null;
                m_Device.GetParameter(PARAMETER_NAMES[i], ref value);
                // A name the device does not know leaves value null, and Convert.ToString of a
                // null object gives an empty box.
                m_TextBoxes[i].Text = Convert.ToString(value);
            }
        }

        /// <summary>
        /// 把窗口中的参数写回设备; text that is not a number makes SetParameter throw.
        /// </summary>
        public void CollectionParameter()
        {
            for (int i = 0; i < PARAMETER_NAMES.Length; i++)
            {
                // The raw text is passed on, so parsing and its failure belong to the device.
                // Boxes are written in PARAMETER_NAMES order, and a bad entry stops the loop
                // there.
                m_Device.SetParameter(PARAMETER_NAMES[i], m_TextBoxes[i].Text);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The boxes are filled before base.OnLoad raises Load, so Load handlers and the first
            // paint already see current values.
            RefleshParameter();
            base.OnLoad(e);
        }

        public DelegateOnApplySetting OnApplySetting;

        /// <summary>
        /// This array fixes both the row order on screen and the order in which CollectionParameter
        /// writes values back.
        /// </summary>
        private static readonly string[] PARAMETER_NAMES =
        {
            UTBaseDevice.ELEMENT_SPECIFICATT_COMPORT,
            UTBaseDevice.ELEMENT_SPECIFICATT_BAUDRATE,
            UTBaseDevice.ELEMENT_SPECIFICATT_PARITY,
            UTBaseDevice.ELEMENT_SPECIFICATT_DATABITS,
            UTBaseDevice.ELEMENT_SPECIFICATT_STOPBITS,
            UTBaseDevice.ELEMENT_SPECIFICATT_READTIMEOUT
        };

        private UTLight_HighBright m_Device;
        private TextBox[] m_TextBoxes;
    }//end class LightSettingForm
}//end namespace UT.Device
