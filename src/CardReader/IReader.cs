using System;

namespace Callator.Huiwu.Core.CardReader
{
    /// <summary>
    /// A card reader. The callbacks arrive on the reader's own thread.
    /// </summary>
    public interface IReader
    {
        /// <summary>
        /// Starts reading in the background: onCard gets each card number read, onAlert a device
        /// error, onConnected whether the device is connected. A new start replaces the running one.
        /// </summary>
        void StartReadAysnc(Action<string> onCard, Action<string> onAlert, Action<bool> onConnected = null);

        bool IsReading();

        /// <summary>Stops reading; safe to call when not reading.</summary>
        void StopRead();
    }
}
