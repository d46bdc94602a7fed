namespace Callator.Huiwu.Core.CardReader
{
    /// <summary>RL8000 RFID reader: hands on the number (UID) of each card read.</summary>
    public class RL8000Reader : CardReaderBase
    {
        public static RL8000Reader Instance { get; } = new RL8000Reader();

        private RL8000Reader() : base("RFID读卡器") { }
    }
}
