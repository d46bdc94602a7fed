/*
 * Base for change notification: derived classes raise PropertyChanged by name or through a lambda
 * naming the property.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Callator.Huiwu.Core
{
    /// <summary>
    /// 属性变更通知基类: OnPropertyChanged(() => Prop)
    /// </summary>
    public abstract class KNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The cast throws unless the lambda body is a plain member access such as () =>
            // Status.
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
