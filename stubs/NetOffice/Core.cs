// Stand-in for NetOffice (core): plain .NET objects in place of COM wrappers; no COM anywhere.
using System;
using System.Reflection;

namespace NetOffice
{
    public delegate void OnDisposeEventHandler(OnDisposeEventArgs eventArgs);

    public class OnDisposeEventArgs : EventArgs
    {
        public OnDisposeEventArgs(COMObject sender) { Sender = sender; }
        public COMObject Sender { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Base of every wrapper. Two wrappers are equal only when they are the same in-memory object.
    /// </summary>
    public class COMObject : IDisposable
    {
        private object _underlying;

        protected COMObject() { _underlying = this; }

        public COMObject(object proxy)
        {
            COMObject other = proxy as COMObject;
            _underlying = other != null ? other.UnderlyingObject : proxy;
        }

        /// <summary>The object this wrapper stands for (the wrapper itself for in-memory objects).</summary>
        public object UnderlyingObject { get { return _underlying; } }

        internal bool IsDisposed { get; private set; }

        public event OnDisposeEventHandler OnDispose;

        public virtual void Dispose()
        {
            if (IsDisposed)
                return;
            if (OnDispose != null)
            {
                var args = new OnDisposeEventArgs(this);
                OnDispose(args);
                if (args.Cancel)
                    return;
            }
            IsDisposed = true;
        }

        public static bool operator ==(COMObject a, COMObject b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            return ReferenceEquals(a.UnderlyingObject, b.UnderlyingObject);
        }

        public static bool operator !=(COMObject a, COMObject b) { return !(a == b); }

        public override bool Equals(object obj) { return this == (obj as COMObject); }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(_underlying); }
    }

    public static class Invoker
    {
        /// <summary>
        /// Late-bound call of a method by name. An object that has no such method answers null,
        /// as Office does for an unknown image id.
        /// </summary>
        public static object SingleMethodReturn(object comObject, string name, object[] paramsArray)
        {
            if (comObject == null)
                throw new ArgumentNullException("comObject");
            MethodInfo method = comObject.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
                return null;
            return method.Invoke(comObject, paramsArray);
        }
    }

    public static class DebugConsole
    {
        public static void WriteException(Exception exception)
        {
            if (exception != null)
                Console.Error.WriteLine("[NetOffice] " + exception);
        }
    }
}
