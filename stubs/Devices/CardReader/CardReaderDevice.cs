// Stand-in for the card-reader hardware (the RL8000 RFID reader and the ID-card reader), which cannot
// be had here. It is not the vendors' SDK: it always reports itself connected, and hands on the card
// numbers written, one a line, to a plain text file (the app's `card_reader_file` setting).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Callator.Huiwu.Devices.CardReader
{
    public class CardReaderDevice
    {
        private readonly string _file;
        private long _position;

        /// <summary>Opens the device on the file; only lines written after opening are handed on.</summary>
        public CardReaderDevice(string file)
        {
            _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            _position = File.Exists(_file) ? new FileInfo(_file).Length : 0;
        }

        public bool IsConnected => true;

        /// <summary>The card numbers of the whole lines added since the last call.</summary>
        public List<string> ReadCards()
        {
            var cards = new List<string>();
            if (!File.Exists(_file)) return cards;
            using (var stream = new FileStream(_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (stream.Length < _position) _position = 0;
                stream.Position = _position;
                var bytes = new byte[stream.Length - _position];
                var read = stream.Read(bytes, 0, bytes.Length);
                var end = read == 0 ? -1 : Array.LastIndexOf(bytes, (byte)'\n', read - 1);
                if (end < 0) return cards;
                _position += end + 1;
                foreach (var line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n'))
                    if (line.Trim().Length > 0) cards.Add(line.Trim());
            }
            return cards;
        }
    }
}
