/*
 * Edits a date at year, quarter, month or day granularity, either alone or as a start and end
 * pair. SetValue reads the granularity and range flag from the parameter, calls ApplyFreq to set
 * picker formats and visibility, and then parses the default text into the pickers. DateString
 * formats the pickers back into text. For quarters, each picker supplies only the year and a
 * drop-down beside it holds the quarter. OnLayout places the five child controls side by side
 * across the control's width, giving the quarter boxes and separator zero width when they are
 * unused.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Talsarix.WebClient;

namespace WordAddInBase.ParameterPanel.CustomComponent
{
    /// <summary>
    /// 日期周期快速选择：按参数的周期（年、季、月、日）选择一个日期，
    /// FreqDatePickRange 参数选择起止两个日期。
    /// 值的格式：年 yyyy，季 yyyyQn，月 yyyy-MM，日 yyyy-MM-dd；区间为 "起,止"。
    /// </summary>
    public class FreqDatePick : UserControl
    {
        private enum Freq
        {
            Year,
            Quarter,
            Month,
            Day
        }

        /// <summary>
        /// Stays Day until SetValue says otherwise, so an unconfigured control shows full dates.
        /// </summary>
        private Freq _freq = Freq.Day;
        /// <summary>
        /// Set from the parameter's component type; it shows the end picker and separator and makes
        /// DateString return two parts.
        /// </summary>
        private bool _range;
        private readonly DateTimePicker _startPicker = new DateTimePicker();
        private readonly DateTimePicker _endPicker = new DateTimePicker();
        private readonly ComboBox _startQuarter = new ComboBox();
        private readonly ComboBox _endQuarter = new ComboBox();
        private readonly Label _toLabel = new Label();

        public FreqDatePick()
        {
            foreach (ComboBox quarter in new ComboBox[] { _startQuarter, _endQuarter })
            {
                quarter.DropDownStyle = ComboBoxStyle.DropDownList;
                quarter.Items.AddRange(new object[] { "Q1", "Q2", "Q3", "Q4" });
                // Index 0 is Q1, so a quarter box that is never set reports quarter 1.
                quarter.SelectedIndex = 0;
            }
            _startPicker.Format = DateTimePickerFormat.Custom;
            _endPicker.Format = DateTimePickerFormat.Custom;
            _toLabel.Text = "~";
            _toLabel.TextAlign = ContentAlignment.MiddleCenter;
            Controls.AddRange(new Control[] { _startPicker, _startQuarter, _toLabel, _endPicker, _endQuarter });
            ApplyFreq();
        }

        /// <summary>
        /// 按参数定义设置周期与是否区间，并显示默认值。
        /// 周期取自参数定义的 freq（year/quarter/month/day 或 Y/Q/M/D），没有时按默认值的格式判断。
        /// </summary>
        public void SetValue(Parameter param, string[] defaultValue)
        {
            _range = param.componentType == ComponentType.FreqDatePickRange;
            // Only the first entry is read; a range default is a single "start,end" string.
            string value = defaultValue != null && defaultValue.Length > 0 ? defaultValue[0] : null;
            string[] parts = string.IsNullOrEmpty(value) ? new string[0] : value.Split(',');
            // The first part doubles as the sample used to guess the granularity when the
            // definition names none.
            _freq = ReadFreq(param.componentDefine, parts.Length > 0 ? parts[0] : null);
            ApplyFreq();
            if (parts.Length > 0)
            {
                SetPart(parts[0].Trim(), _startPicker, _startQuarter);
            }
            if (parts.Length > 1)
            {
                SetPart(parts[1].Trim(), _endPicker, _endQuarter);
            }
            else if (parts.Length > 0)
            {
                // A single value fills both pickers, so a range default of "2020" opens as 2020 to
                // 2020.
                SetPart(parts[0].Trim(), _endPicker, _endQuarter);
            }
        }

        /// <summary>
        /// 选择的日期串
        /// </summary>
        public string DateString
        {
            get
            {
                string start = GetPart(_startPicker, _startQuarter);
                // Example: quarter range with pickers in 2023 and 2024 and boxes on Q2 and Q1
                // yields "2023Q2,2024Q1".
                return _range ? start + "," + GetPart(_endPicker, _endQuarter) : start;
            }
        }

        /// <summary>
        /// A definition that fails to parse is ignored. An explicit freq always wins, and unknown
        /// freq text gives Day rather than falling back to the sample. Without freq, the sample's
        /// shape decides: any 'Q' means Quarter, 4 characters Year, 7 Month, anything else Day;
        /// "2023-05" has 7 characters, so Month.
        /// </summary>
        private static Freq ReadFreq(string componentDefine, string sample)
        {
            string freq = null;
            if (!string.IsNullOrEmpty(componentDefine))
            {
                try
                {
                    JObject def = JObject.Parse(componentDefine);
                    freq = def.Value<string>("freq");
                }
                catch (Exception)
                {
                }
            }
            if (!string.IsNullOrEmpty(freq))
            {
                switch (freq.Trim().ToUpperInvariant())
                {
                    case "Y":
                    case "YEAR":
                        return Freq.Year;
                    case "Q":
                    case "QUARTER":
                        return Freq.Quarter;
                    case "M":
                    case "MONTH":
                        return Freq.Month;
                    default:
                        return Freq.Day;
                }
            }
            if (string.IsNullOrEmpty(sample))
                return Freq.Day;
            sample = sample.Trim();
            if (sample.IndexOf('Q') >= 0)
                return Freq.Quarter;
            if (sample.Length == 4)
                return Freq.Year;
            if (sample.Length == 7)
                return Freq.Month;
            return Freq.Day;
        }

        private void ApplyFreq()
        {
            string format;
            switch (_freq)
            {
                case Freq.Year:
                case Freq.Quarter:
                    // Quarter pickers show only the year because the quarter comes from the box
                    // beside them.
                    format = "yyyy";
                    break;
                case Freq.Month:
                    format = "yyyy-MM";
                    break;
                default:
                    format = "yyyy-MM-dd";
                    break;
            }
            _startPicker.CustomFormat = format;
            _endPicker.CustomFormat = format;
            _startQuarter.Visible = _freq == Freq.Quarter;
            _endQuarter.Visible = _freq == Freq.Quarter && _range;
            _toLabel.Visible = _range;
            _endPicker.Visible = _range;
            // Widths depend on _freq and _range, so layout is redone after they change.
            PerformLayout();
        }

        /// <summary>
        /// For quarters the text is split at 'Q': "2023-Q3" gives quarter 3 and year text "2023"
        /// once the trailing '-' is trimmed, and a missing or out-of-range quarter becomes 1. Text
        /// matching no format leaves the picker's date unchanged but still sets the quarter box,
        /// which is Q1 for non-quarter granularities.
        /// </summary>
        private void SetPart(string text, DateTimePicker picker, ComboBox quarter)
        {
            DateTime date;
            int q = 1;
            if (_freq == Freq.Quarter)
            {
                int qPos = text.IndexOf('Q');
                if (qPos < 0 || !int.TryParse(text.Substring(qPos + 1), out q) || q < 1 || q > 4)
                    q = 1;
                if (qPos >= 0)
                    text = text.Substring(0, qPos).TrimEnd('-');
            }
            // A year-only parse gives January 1 of that year, so the picker's month and day are
            // reset.
            string[] formats = { "yyyy", "yyyy-MM", "yyyy-MM-dd", "yyyyMM", "yyyyMMdd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss" };
            if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                picker.Value = date;
            }
            quarter.SelectedIndex = q - 1;
        }

        private string GetPart(DateTimePicker picker, ComboBox quarter)
        {
            DateTime date = picker.Value;
            switch (_freq)
            {
                case Freq.Year:
                    return date.ToString("yyyy", CultureInfo.InvariantCulture);
                case Freq.Quarter:
                    return date.ToString("yyyy", CultureInfo.InvariantCulture) + "Q" + (quarter.SelectedIndex + 1);
                case Freq.Month:
                    return date.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                default:
                    return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Example: width 300 as a quarter range gives (300 - 16 - 45*2) / 2 = 97 per picker; a
            // single day picker takes the full width.
            int quarterWidth = _freq == Freq.Quarter ? 45 : 0;
            int toWidth = _range ? 16 : 0;
            int parts = _range ? 2 : 1;
            // The 20-pixel floor keeps pickers usable when the control is very narrow, at the cost
            // of overflowing its width.
            int pickerWidth = Math.Max((Width - toWidth - quarterWidth * parts) / parts, 20);
            int x = 0;
            // Every control is placed in a fixed order even when hidden, so the hidden end picker
            // in single mode still gets bounds.
            _startPicker.SetBounds(x, 0, pickerWidth, Height);
            x += pickerWidth;
            _startQuarter.SetBounds(x, 0, quarterWidth, Height);
            x += quarterWidth;
            _toLabel.SetBounds(x, 0, toWidth, Height);
            x += toWidth;
            _endPicker.SetBounds(x, 0, pickerWidth, Height);
            x += pickerWidth;
            _endQuarter.SetBounds(x, 0, quarterWidth, Height);
        }
    }
}
