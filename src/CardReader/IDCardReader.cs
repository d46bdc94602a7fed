namespace Callator.Huiwu.Core.CardReader
{
    /// <summary>ID-card reader: hands on the ID number of each card read.</summary>
    public class IDCardReader : CardReaderBase
    {
        public static IDCardReader Instance { get; } = new IDCardReader();

        private IDCardReader() : base("身份证读卡器") { }
    }
}
