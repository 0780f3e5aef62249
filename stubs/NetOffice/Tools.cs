// Stand-in for NetOffice.Tools and NetOffice.OfficeApi.Tools: add-in attributes, enums, delegates,
// the pane queue, and the registration the COM add-in bases share. No COM anywhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace NetOffice.Tools
{
    public enum ext_ConnectMode { ext_cm_AfterStartup = 0, ext_cm_Startup = 1, ext_cm_External = 2, ext_cm_CommandLine = 3 }

    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0, ext_dm_UserClosed = 1 }

    public enum RegistrySaveLocation { LocalMachine = 0, CurrentUser = 1 }

    public enum RegisterMode { CallBefore = 0, CallAfter = 1, CallBeforeAndAfter = 2, Replace = 3 }

    public enum ErrorMethodKind { OnConnection, OnDisconnection, OnStartupComplete, OnAddInsUpdate, OnBeginShutdown, GetCustomUI, CTPFactoryAvailable, RegisterFunction, UnRegisterFunction }

    public delegate void OnStartupCompleteEventHandler(ref Array custom);
    public delegate void OnConnectionEventHandler(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
    public delegate void OnDisconnectionEventHandler(ext_DisconnectMode RemoveMode, ref Array custom);

    /// <summary>The calls the Office host makes on a COM add-in.</summary>
    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class COMAddinAttribute : Attribute
    {
        public COMAddinAttribute(string name, string description, int loadBehavior)
        {
            Name = name;
            Description = description;
            LoadBehavior = loadBehavior;
        }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public int LoadBehavior { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegistryLocationAttribute : Attribute
    {
        public RegistryLocationAttribute(RegistrySaveLocation value) { Value = value; }
        public RegistrySaveLocation Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomUIAttribute : Attribute
    {
        public CustomUIAttribute(string value) { Value = value; }
        public string Value { get; private set; }
    }

    /// <summary>Marks a static method (Type, RegisterMode) that registration calls.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RegisterFunctionAttribute : Attribute
    {
        public RegisterFunctionAttribute(RegisterMode value) { Value = value; }
        public RegisterMode Value { get; private set; }
    }

    /// <summary>Marks an instance method (ErrorMethodKind, Exception) that receives add-in errors.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RegisterErrorHandlerAttribute : Attribute
    {
    }

    public static class AttributeHelper
    {
        public static MethodInfo GetRegisterErrorMethod(Type type)
        {
            return FindMethod(type, typeof(RegisterErrorHandlerAttribute), BindingFlags.Instance);
        }

        public static RegistryLocationAttribute GetRegistryLocationAttribute(Type type)
        {
            return (RegistryLocationAttribute)type.GetCustomAttributes(typeof(RegistryLocationAttribute), true).FirstOrDefault()
                ?? new RegistryLocationAttribute(RegistrySaveLocation.CurrentUser);
        }

        public static ProgIdAttribute GetProgIDAttribute(Type type)
        {
            return (ProgIdAttribute)type.GetCustomAttributes(typeof(ProgIdAttribute), false).FirstOrDefault()
                ?? new ProgIdAttribute(type.FullName);
        }

        internal static COMAddinAttribute GetCOMAddinAttribute(Type type)
        {
            return (COMAddinAttribute)type.GetCustomAttributes(typeof(COMAddinAttribute), true).FirstOrDefault()
                ?? new COMAddinAttribute(type.FullName, type.FullName, 3);
        }

        internal static MethodInfo FindMethod(Type type, Type attribute, BindingFlags kind)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(kind | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.GetCustomAttributes(attribute, false).Length > 0)
                        return m;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the add-in key Office reads at start-up (Software\Microsoft\Office\&lt;host&gt;\AddIns\&lt;ProgId&gt;)
        /// under the hive the add-in asks for, then calls the add-in's [RegisterFunction] method.
        /// </summary>
        internal static void Register(Type type, string host)
        {
            COMAddinAttribute addin = GetCOMAddinAttribute(type);
            RegistryLocationAttribute location = GetRegistryLocationAttribute(type);
            ProgIdAttribute progId = GetProgIDAttribute(type);
            MethodInfo function = FindMethod(type, typeof(RegisterFunctionAttribute), BindingFlags.Static);
            RegisterMode mode = function == null ? RegisterMode.CallAfter
                : ((RegisterFunctionAttribute)function.GetCustomAttributes(typeof(RegisterFunctionAttribute), false)[0]).Value;
            if (function != null && (mode == RegisterMode.CallBefore || mode == RegisterMode.CallBeforeAndAfter || mode == RegisterMode.Replace))
            {
                function.Invoke(null, new object[] { type, mode });
                if (mode == RegisterMode.Replace)
                    return;
            }
            RegistryKey hive = location.Value == RegistrySaveLocation.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser;
            using (RegistryKey key = hive.CreateSubKey(@"Software\Microsoft\Office\" + host + @"\AddIns\" + progId.Value))
            {
                key.SetValue("LoadBehavior", addin.LoadBehavior, RegistryValueKind.DWord);
                key.SetValue("FriendlyName", addin.Name);
                key.SetValue("Description", addin.Description);
            }
            if (function != null && (mode == RegisterMode.CallAfter || mode == RegisterMode.CallBeforeAndAfter))
                function.Invoke(null, new object[] { type, mode });
        }
    }

    /// <summary>Base of a COM add-in of either host: takes the host's calls and raises them as events.</summary>
    public abstract class COMAddinBase<TApplication, TTaskPane> : IDTExtensibility2 where TApplication : COMObject
    {
        private readonly NetOffice.OfficeApi.Tools.CustomTaskPaneCollection _taskPanes = new NetOffice.OfficeApi.Tools.CustomTaskPaneCollection();
        private readonly List<TTaskPane> _instances = new List<TTaskPane>();

        protected COMAddinBase() { Type = GetType(); }

        protected TApplication Application { get; private set; }
        protected NetOffice.OfficeApi.ICTPFactory TaskPaneFactory { get; set; }
        protected List<TTaskPane> TaskPaneInstances { get { return _instances; } }
        protected NetOffice.OfficeApi.Tools.CustomTaskPaneCollection TaskPanes { get { return _taskPanes; } }
        protected Type Type { get; private set; }

        public event OnStartupCompleteEventHandler OnStartupComplete;
        public event OnConnectionEventHandler OnConnection;
        public event OnDisconnectionEventHandler OnDisconnection;

        void IDTExtensibility2.OnConnection(object application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            Application = (TApplication)application;
            if (OnConnection != null)
                OnConnection(application, ConnectMode, AddInInst, ref custom);
        }

        void IDTExtensibility2.OnStartupComplete(ref Array custom)
        {
            if (OnStartupComplete != null)
                OnStartupComplete(ref custom);
        }

        void IDTExtensibility2.OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            if (OnDisconnection != null)
                OnDisconnection(RemoveMode, ref custom);
        }

        /// <summary>
        /// In this stub the body is empty, so the host's call is dropped; NetOffice's add-in base
        /// raises an OnAddInsUpdate event for it instead.
        /// </summary>
        void IDTExtensibility2.OnAddInsUpdate(ref Array custom) { }

        /// <summary>
        /// In this stub the body is empty, so the host's call is dropped; NetOffice's add-in base
        /// raises an OnBeginShutdown event for it instead.
        /// </summary>
        void IDTExtensibility2.OnBeginShutdown(ref Array custom) { }

        /// <summary>The ribbon XML; the base holds none.</summary>
        public virtual string GetCustomUI(string RibbonID) { return string.Empty; }

        public virtual void CTPFactoryAvailable(object CTPFactoryInst)
        {
            TaskPaneFactory = new NetOffice.OfficeApi.ICTPFactory(Application, CTPFactoryInst);
        }
    }
}

namespace NetOffice.OfficeApi.Tools
{
    /// <summary>A pane asked for before Office handed over its pane factory.</summary>
    public class TaskPaneInfo
    {
        private readonly Dictionary<string, object> _changed = new Dictionary<string, object>();

        public TaskPaneInfo(Type type, string title)
        {
            Type = type;
            Title = title;
        }
        public Type Type { get; private set; }
        public string Title { get; set; }
        public NetOffice.OfficeApi._CustomTaskPane Pane { get; set; }
        public bool IsLoaded { get; set; }
        /// <summary>Pane properties recorded before the pane existed, applied once it is made.</summary>
        public Dictionary<string, object> ChangedProperties { get { return _changed; } }
    }

    public class CustomTaskPaneCollection : IEnumerable<TaskPaneInfo>
    {
        private readonly List<TaskPaneInfo> _items = new List<TaskPaneInfo>();

        public TaskPaneInfo Add(Type taskPaneType, string title)
        {
            var info = new TaskPaneInfo(taskPaneType, title);
            _items.Add(info);
            return info;
        }
        public TaskPaneInfo this[int index] { get { return _items[index]; } }
        public int Count { get { return _items.Count; } }
        public IEnumerator<TaskPaneInfo> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
