/*
 * Holds two configuration values: an append-only list of extension names and one message string
 * set and read through setClickOkButtonMessage and getClickOkButtonMessage.
 */
using System;
using System.Collections.Generic;


using System.Drawing.Drawing2D;
using System.Resources;
using System.Security.Cryptography;

using Newtonsoft.Json;




namespace WordAddInBase.DocEdit
{
    public class ConfigInfo
    {
        private System.Collections.Generic.List<string> extNames = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes a caller makes show up here.
        /// </summary>
        public List<String> getExtNames()
        {
            return this.extNames;
        }

        public void addExtName(string extName)
        {
            this.extNames.Add(extName);
        }

        private string clickOkButtonMessage;

        public void setClickOkButtonMessage(String value)
        {
            this.clickOkButtonMessage = value;
        }

        public String getClickOkButtonMessage()
        {
            return this.clickOkButtonMessage;
        }
    }






}
