/*
 * Abstract base for view models that holds the bound view element and a messenger that falls back
 * to the shared default. It also has helpers that pass page navigation and refresh on to
 * SystemCommands, run work on the element's dispatcher and open dialogs. Subclasses register
 * message handlers through MessengerInstance, and Cleanup unregisters them from whatever that
 * getter returns.
 */
using System;
using System.Windows;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core;
using Callator.Huiwu.Core.Messaging;
using SystemCommands = Callator.Huiwu.Commands.SystemCommands;

namespace Callator.Huiwu.ViewModels
{
    public abstract class VBase : KNotifyPropertyChanged
    {
        /// <summary>
        /// window视图
        /// </summary>
        public FrameworkElement Element { get; set; }

        private IMessenger _messengerInstance;

        /// <summary>
        /// Reads fall back to Messenger.Default while the field is null, so the parameterless
        /// constructor uses the shared messenger. Replacing it after handlers are registered makes
        /// Cleanup unregister from the new messenger instead.
        /// </summary>
        public IMessenger MessengerInstance
        {
            get => _messengerInstance ?? Messenger.Default;
            set => _messengerInstance = value;
        }

        #region Constructs

        protected VBase()
        {
        }

        protected VBase(IMessenger messenger)
        {
            MessengerInstance = messenger;
        }

        #endregion

        #region 右侧界面跳转

        /// <summary>
        /// 界面跳转
        /// </summary>
        /// <param name="uri">界面</param>
        /// <param name="menudId">菜单id</param>
        protected void Jump(string uri,int menudId=0 )
        {
            SystemCommands.JumpPage(uri, menudId);
        }

        /// <summary>
        /// 界面跳转:传入界面page
        /// </summary>
        /// <param name="page"></param>
        /// <param name="menudId">菜单id</param>
        protected void Jump(KPage page, int menudId = 0)
        {
            SystemCommands.JumpPage(page, menudId);
        }

        #endregion

        #region 刷新当前界面

        /// <summary>
        /// 刷新当前界面
        /// </summary>
        protected void Refresh()
        {
            SystemCommands.Refresh();
        }

        #endregion

        #region 绑定UI线程

        public void UiInvoke(Action action)
        {
            try
            {
                // Dispatcher.Invoke runs the action synchronously on the thread that owns Element,
                // so Element must be set before calling. Any exception is logged and not rethrown,
                // so the caller never sees it.
                Element.Dispatcher.Invoke(action);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message, ex);
            }
        }

        #endregion

        #region 弹出框方法

        protected void ShowDialog<T>() where T : KDialog, new()
        {
            // Each call builds a new dialog through T's parameterless constructor.
            T win = new T();
            win.Show(null, true);
        }

        #endregion

        public virtual void Cleanup()
        {
            MessengerInstance.Unregister(this);
        }
    }
}
