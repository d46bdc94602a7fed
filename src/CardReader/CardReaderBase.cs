using System;
using System.Threading;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Devices.CardReader;

namespace Callator.Huiwu.Core.CardReader
{
    /// <summary>
    /// Polls the card-reader device (stubs/Devices: CardReaderDevice, on the file named by the
    /// `card_reader_file` setting) on a background thread.
    /// </summary>
    public abstract class CardReaderBase : IReader
    {
        private readonly string _name;
        // Each start makes a new run; a read loop ends as soon as it is no longer the current run.
        private volatile object _run;

        protected CardReaderBase(string name)
        {
            _name = name;
        }

        public bool IsReading() => _run != null;

        public void StartReadAysnc(Action<string> onCard, Action<string> onAlert, Action<bool> onConnected = null)
        {
            var run = _run = new object();
            new Thread(() =>
            {
                try
                {
                    var device = new CardReaderDevice(ConfigHelper.Read<string>("card_reader_file"));
                    onConnected?.Invoke(device.IsConnected);
                    while (run == _run)
                    {
                        foreach (var card in device.ReadCards())
                            if (run == _run) onCard(card);
                        Thread.Sleep(300);
                    }
                }
                catch (Exception ex)
                {
                    if (run != _run) return;
                    _run = null;
                    onConnected?.Invoke(false);
                    onAlert?.Invoke(_name + "读卡失败：" + ex.Message);
                }
            }) { IsBackground = true }.Start();
        }

        public void StopRead() => _run = null;
    }
}
