using System;

namespace Callator.Huiwu.Core.Messaging
{
    /// <summary>
    /// 消息: 按接收者类型和 token 同步投递
    /// </summary>
    public interface IMessenger
    {
        /// <summary>注册带消息的处理; token 为 null 时只收无 token 的通知</summary>
        void Register<TMessage>(object recipient, Action<TMessage> action, string token = null);

        /// <summary>注册无消息的处理</summary>
        void Register<TRecipient>(TRecipient recipient, Action action, string token);

        /// <summary>把消息发给 TTarget 类型的接收者在 token 下注册的 Action&lt;TMessage&gt;</summary>
        void Notify<TMessage, TTarget>(TMessage message, string token);

        /// <summary>调用 TTarget 类型的接收者在 token 下注册的无参处理</summary>
        void Notify<TTarget>(string token);

        /// <summary>删除接收者的全部处理</summary>
        void Unregister(object recipient);
    }
}
