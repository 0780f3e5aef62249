/*
 * Holds parameter candidate values as value/display-text pairs, either one at a time or as a
 * collection that keeps the pairs alongside a comma-joined display text. ToString on both returns
 * display text rather than the raw value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Talsarix.WebClient;

namespace WordAddInBase.Tree
{
    public class ParamStandByValue
    {
        public string paramValue;
        public string paramDisplayValue;

        public ParamStandByValue()
        {

        }

        /// <summary>
        /// arr must hold at least two elements: the value at index 0 and the display text at index
        /// 1.
        /// </summary>
        public ParamStandByValue(string[] arr)
        {
            this.paramValue = arr[0];
            this.paramDisplayValue = arr[1];
        }

        public ParamStandByValue(string value, string displayValue)
        {
            this.paramValue = value;
            this.paramDisplayValue = displayValue;
        }

        /// <summary>
        /// Equal only when both value and display text match; a ParamStandByValueEx compares by
        /// those two fields as well, ignoring its id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            ParamStandByValue other = obj as ParamStandByValue;
            if (other == null)
                return false;
            return other.paramValue == this.paramValue && other.paramDisplayValue == this.paramDisplayValue;
        }

        public override string ToString()
        {
            return this.paramDisplayValue;
        }
    }


    public class ParamStandByValueColloction
    {
        private string _text;

        public string[][] Value { get; private set; }

        /// <summary>
        /// arr[0] holds comma-separated values and arr[1] comma-separated display texts, and pairs
        /// are formed up to the shorter list. Example: {"1,2,3", "A,B"} gives
        /// {{"1","A"},{"2","B"}}. The text stays the raw arr[1], so {"1,2", "A,B,C"} yields two
        /// pairs but the text "A,B,C".
        /// </summary>
        public ParamStandByValueColloction(string[] arr)
        {
            var arrValue = arr[0].Split(',');
            var arrDisValue = arr[1].Split(',');
            this._text = arr[1];
            List<string[]> list = new List<string[]>();
            for (int i = 0; i < arrValue.Length && i < arrDisValue.Length; i ++)
            {
                list.Add(new string[] { arrValue[i], arrDisValue[i] });
            }
            this.Value = list.ToArray();
        }

        /// <summary>
        /// Each inner array must have at least two elements; the text joins their second elements
        /// with commas.
        /// </summary>
        public ParamStandByValueColloction(string[][] arr)
        {
            this.Value = arr;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (var sub in this.Value)
            {
                if (sb.Length > 0)
                    sb.Append(",");
                sb.Append(sub[1]);
            }
            this._text = sb.ToString();
        }

        public ParamStandByValueColloction(ParamStandByValue[] arr)
        {
            List<string[]> list = new List<string[]>();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (var sub in arr)
            {
                list.Add(new string[] { sub.paramValue, sub.paramDisplayValue });
                if (sb.Length > 0)
                    sb.Append(",");
                sb.Append(sub.paramDisplayValue);
            }
            this._text = sb.ToString();
            this.Value = list.ToArray();
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class ParamStandByValueEx : ParamStandByValue
    {
        public string id;
       
        public ParamStandByValueEx()
        {
        }
    }
}
