/*
 * Shows a topmost progress form while a worker method runs synchronously on the calling thread,
 * and returns whatever the worker stored in WaitWindowEventArgs.Result. A static Show creates a
 * WaitWindow, which builds a WaitWindowGUI, shows it, and calls the worker with event args
 * carrying itself and the arguments. When the worker ends, the form is closed and disposed. The
 * worker reports progress or cancels through the Window property of those args. All of these calls
 * reach the form, so they are only usable while the worker runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WordAddInBase.Util
{
    public class WaitWindow
    {
        internal delegate void MethodInvoker<T>(T value);
        internal delegate void MessageInvoker(string msg, double percent);

        private WaitWindowGUI _GUI;
        internal EventHandler<WaitWindowEventArgs> _WorkerMethod;
        internal List<object> _Args;

        public static object Show(EventHandler<WaitWindowEventArgs> workerMethod)
        {
            // The null message makes ShowWindow use the default Resources.WaitWindow_Doing text.
            return Show(workerMethod, null);
        }

        public static object Show(EventHandler<WaitWindowEventArgs> workerMethod, string message)
        {
            // The arguments list is empty rather than null, so workers can read Arguments without
            // a null check.
            return new WaitWindow().ShowWindow(workerMethod, message,  new List<object>());
        }

        public static object Show(EventHandler<WaitWindowEventArgs> workerMethod, string message, params object[] args)
        {
            List<object> lstArgs = new List<object>(); ;
            lstArgs.AddRange (args);
            return new WaitWindow().ShowWindow(workerMethod, message, lstArgs);
        }

        private WaitWindow()
        {
            
        }

        /// <summary>
        /// 使控件可见
        /// </summary>
        public bool Visible
        {
            get
            {
                return _GUI.Visible;
            }
            set
            {
                _GUI.Visible = value;
            }
        }

        /// <summary>
        /// 设置提示信息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="percent"></param>
        public void SetMessage(string msg, double percent)
        {
            // From another thread, the update is marshalled onto the form's thread with Invoke,
            // which blocks until it has run. On the form's own thread, the form is repainted right
            // away with Update, since the busy worker keeps the message loop from painting it.
            if (_GUI.InvokeRequired)
            {
                _GUI.Invoke(new MessageInvoker(_GUI.SetMessage), msg ,percent);
            }
            else
            {
                _GUI.SetMessage(msg, percent);
                _GUI.Update();
            }
        }

        public void SetMessage( double percent)
        {
            if (_GUI.InvokeRequired)
            {
                _GUI.Invoke(new MethodInvoker<double>(_GUI.SetMessage), percent);
            }
            else
            {
                _GUI.SetMessage(percent);
                _GUI.Update();
            }
        }

        /// <summary>
        /// 取消执行
        /// </summary>
        public void Cancel()
        {
            // Unlike SetMessage, this always goes through Invoke, which runs synchronously on the
            // form's thread.
            _GUI.Invoke(new MethodInvoker(_GUI.Cancel));
        }

        /// <summary>
        /// 显示对话
        /// </summary>
        /// <param name="workerMethod"></param>
        /// <param name="message"></param>
        private object ShowWindow(EventHandler<WaitWindowEventArgs> workerMethod, string message, List<object> args)
        {
            if (workerMethod == null)
                throw new ArgumentException("No worker method has been specified.", "workerMethod");

            _WorkerMethod  = workerMethod;
            _Args = args;

            if (string.IsNullOrEmpty(message))
                message = Resources.WaitWindow_Doing;

            _GUI = new WaitWindowGUI(this);
            _GUI.MessageLabel.Text = message;
            _GUI.StartPosition = FormStartPosition.CenterScreen;
            _GUI.TopMost = true;
            _GUI.Show();
            _GUI.MessageLabel.Text = message;
            _GUI.Update();
            WaitWindowEventArgs eventArgs = new WaitWindowEventArgs(this, args);
            try
            {
                // The worker runs on this thread while the form is up. If it throws, the finally
                // block still closes and disposes the form, and the exception reaches the caller.
                workerMethod(this, eventArgs);
            }
            finally
            {
                _GUI.Close();
                _GUI.Dispose();
            }
            // Null unless the worker set Result.
            return eventArgs.Result;
        }
    }

    public class WaitWindowEventArgs : EventArgs
    {
        private WaitWindow _Window;
        private List<object>  _Arguments;
        private object _Result;

        public WaitWindowEventArgs(WaitWindow window,List<object>  args)
        {
            _Window = window;
            _Arguments = args;
        }
        public WaitWindow Window
        {
            get
            {
                return _Window;
            }
        }

        public List<object>  Arguments
        {
            get
            {
                return _Arguments;
            }
        }

        public object Result
        {
            get
            {
                return _Result;
            }
            set
            {
                _Result = value;
            }
        }
    }
}
