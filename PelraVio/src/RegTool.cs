/*
 * Registers the add-in and checks its license through a native library, choosing the 64-bit or
 * 32-bit DLL by process bitness. A single shared instance caches the state in _registered: 0 means
 * not yet checked, 1 registered and -1 not registered. IsRegister checks license.key in the
 * install directory on first use and offers the form when the file is missing. Register writes the
 * file only when the entered name and serial pass SNMatch. CheckRegister combines both.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using NLog;
using WordAddInBase;

namespace PelraVio
{
    class RegTool
    {
        [DllImport("OfficeAddin.dll", EntryPoint = "GetMachineCode", CharSet = CharSet.Ansi)]
        static extern int GetMachineCode32(StringBuilder code);

        [DllImport("OfficeAddin.dll", EntryPoint = "SNMatch", CharSet = CharSet.Unicode)]
        static extern int SNMatch32(string strRegCode, string strSn);


        [DllImport("OfficeAddin64.dll", EntryPoint = "GetMachineCode", CharSet = CharSet.Ansi)]
        static extern int GetMachineCode64(StringBuilder code);

        [DllImport("OfficeAddin64.dll", EntryPoint = "SNMatch", CharSet = CharSet.Unicode)]
        static extern int SNMatch64(string strRegCode, string strSn);

        static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts at 0 so IsRegister does the file check only once; the static methods write this
        /// field through _instance.
        /// </summary>
        int _registered = 0;

        public static string GetMachineCode()
        {
            // The native call fills this 100-character buffer, and its contents become the result.
            StringBuilder code = new StringBuilder(100);
            if (Environment.Is64BitProcess)
            {
                GetMachineCode64(code);
            }
            else
            {
                GetMachineCode32(code);
            }
            return code.ToString();
        }

        public static int SNMatch(string strRegCode, string strSn)
        {
            if (Environment.Is64BitProcess)
            {
                return SNMatch64(strRegCode, strSn);
            }
            else
            {
                return SNMatch32(strRegCode, strSn);
            }
        }

        static void CheckRegCode(bool showRegDlg)
        {
            string licenseFile = Path.Combine(AddinSettings.Instance.InstallDir, "license.key");
            string machineCode = GetMachineCode();

            // Assume unregistered until the file matches, so the early return below and an
            // unprompted mismatch both leave -1.
            _instance._registered = -1;
            if (File.Exists(licenseFile))
            {
                string[] vals = File.ReadAllLines(licenseFile);
                // The lines are user name then serial, the order Register writes them; with fewer
                // than two lines no form is shown, even when showRegDlg is true.
                if (vals.Length < 2)
                    return;
                else if (SNMatch(vals[0].Trim(), vals[1].Trim()) != 0)
                {
                    // The error message and the form appear only when prompting is allowed;
                    // otherwise the state stays at -1.
                    if (showRegDlg)
                    {
                        MessageBox.Show(Resources.OfficeAddin_Installation_Uncorrect, StringResource.SystemTip);
                        Register(licenseFile, machineCode);
                    }
                }
                else
                {
                    _instance._registered = 1;
                }
            }
            else if (showRegDlg)
            {
                Register(licenseFile, machineCode);
            }
        }

        public bool Register()
        {
            try
            {
                string licenseFile = Path.Combine(AddinSettings.Instance.InstallDir, "license.key");
                string machineCode = GetMachineCode();
                Register(licenseFile, machineCode);
                // The static overload records the outcome in _instance._registered, the same field
                // read here.
                return _registered > 0;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        static void Register(string licenseFile, string machineCode)
        {
            using (AddinRegisterForm form = new AddinRegisterForm())
            {
                form.MachineCode = machineCode;
                // A cancelled dialog skips matching and sets -1; the name and serial are
                // null-guarded and trimmed before SNMatch, and only a 0 result writes the file.
                if (form.ShowDialog() == DialogResult.OK
                    && SNMatch((form.UserName ?? string.Empty).Trim(), (form.SN ?? string.Empty).Trim()) == 0)
                {
                    // Stores the untrimmed user name, serial, school name and phone in that order;
                    // CheckRegCode reads the first two lines and UserName the first.
                    File.WriteAllLines(licenseFile, new string[] {
                        form.UserName,
                        form.SN,
                        form.SchoolName,
                        form.Phone});
                    _instance._registered = 1;
                }
                else
                {
                    _instance._registered = -1;
                }
            }
        }

        public bool IsRegister
        {
            get
            {
                // Only the first read touches the file. When the file is missing, the user is
                // prompted, and an empty file is created if registration wrote none.
                if (_registered == 0)
                {
                    string licenseFile = Path.Combine(AddinSettings.Instance.InstallDir, "license.key");
                    if (File.Exists(licenseFile))
                    {
                        CheckRegCode(false);
                    }
                    else
                    {
                        CheckRegCode(true);
                        if (!File.Exists(licenseFile))
                            File.WriteAllText(licenseFile, string.Empty);
                    }
                }
                return _registered > 0;
            }
        }

        public string UserName
        {
            get
            {
                try
                {
                    string licenseFile = Path.Combine(AddinSettings.Instance.InstallDir, "license.key");
                    if (File.Exists(licenseFile))
                    {
                        string[] vals = File.ReadAllLines(licenseFile);
                        // A file with no lines makes this index throw, and the catch turns that
                        // into an empty string.
                        return vals[0].Trim();
                    }
                }
                catch (Exception)
                {
                }
                return string.Empty;
            }
        }
        #region singleton
        private static RegTool _instance = new RegTool();

        private RegTool()
        {
        }

        /**
        * 静态属性Instance，通过它可以实例化外部对象
        */

        public static RegTool Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        /*
         * 检查是否已注册.
         */
        public bool CheckRegister()
        {
            string licenseFile = Path.Combine(AddinSettings.Instance.InstallDir, "license.key");
            // Captured before IsRegister, which may create the file, so a first-time user who
            // cancels the form is not shown it a second time.
            bool isFirstReg = !File.Exists(licenseFile);

            try
            {
                if (IsRegister)
                {
                    return true;
                }
                else if (isFirstReg)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }

            // Reached when an existing file does not register or IsRegister throws; the form is
            // shown again and its result is returned.
            return Instance.Register();
        }

    }
}
