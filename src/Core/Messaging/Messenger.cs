/*
 * Delivers messages synchronously to handlers keyed by recipient object, recipient type and token.
 * Add hangs each handler list on its recipient through a ConditionalWeakTable and records the
 * recipient in a weak list. Find walks that list under the lock, prunes dead entries and copies
 * matching delegates out, and Notify invokes them after the lock is released. Unregister drops a
 * recipient's whole list at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Callator.Huiwu.Core.Messaging
{
    /// <summary>
    /// 默认消息实现. 接收者只被弱引用: 处理挂在接收者上(ConditionalWeakTable),
    /// 所以捕获接收者的 lambda 也不会让已关闭的界面活着.
    /// </summary>
    public class Messenger : IMessenger
    {
        public static IMessenger Default { get; } = new Messenger();

        private class Handler
        {
            public string Token;
            public Delegate Action;
        }

        private readonly ConditionalWeakTable<object, List<Handler>> _handlers = new ConditionalWeakTable<object, List<Handler>>();
        /// <summary>
        /// The weak table cannot be enumerated, so Find iterates this list; a recipient is added
        /// once, with its first handler.
        /// </summary>
        private readonly List<WeakReference> _recipients = new List<WeakReference>();
        private readonly object _lock = new object();

        public void Register<TMessage>(object recipient, Action<TMessage> action, string token = null) => Add(recipient, action, token);

        public void Register<TRecipient>(TRecipient recipient, Action action, string token) => Add(recipient, action, token);

        public void Notify<TMessage, TTarget>(TMessage message, string token)
        {
            // OfType skips handlers of another delegate type, such as a different message type
            // registered under the same token.
            foreach (var action in Find<TTarget>(token).OfType<Action<TMessage>>())
                action(message);
        }

        public void Notify<TTarget>(string token)
        {
            foreach (var action in Find<TTarget>(token).OfType<Action>())
                action();
        }

        public void Unregister(object recipient)
        {
            lock (_lock)
            {
                _handlers.Remove(recipient);
                // Also prunes entries whose recipients were collected.
                _recipients.RemoveAll(w => !w.IsAlive || ReferenceEquals(w.Target, recipient));
            }
        }

        private void Add(object recipient, Delegate action, string token)
        {
            lock (_lock)
            {
                if (!_handlers.TryGetValue(recipient, out var list))
                {
                    list = new List<Handler>();
                    _handlers.Add(recipient, list);
                    _recipients.Add(new WeakReference(recipient));
                }
                list.Add(new Handler { Token = token, Action = action });
            }
        }

        /// <summary>取出要调用的处理(锁外调用, 处理里可再注册或通知)</summary>
        private List<Delegate> Find<TTarget>(string token)
        {
            var found = new List<Delegate>();
            lock (_lock)
            {
                _recipients.RemoveAll(w => !w.IsAlive);
                foreach (var weak in _recipients)
                {
                    var recipient = weak.Target;
                    // Matching uses the runtime type, so subclasses and implementers of TTarget
                    // receive the message; tokens compare exactly, and null matches only null.
                    if (recipient is TTarget && _handlers.TryGetValue(recipient, out var list))
                        found.AddRange(list.Where(h => h.Token == token).Select(h => h.Action));
                }
            }
            return found;
        }
    }
}
