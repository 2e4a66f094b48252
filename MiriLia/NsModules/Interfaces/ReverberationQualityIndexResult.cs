namespace MiriLia.NsModules.Interfaces
{
    /// <summary>
    /// One quality indicator of a decay: its value, whether it meets the limit, and which it is.
    /// </summary>
    public class ReverberationQualityIndexResult
    {
        public ReverberationQualityIndexResult(double value, bool isValid, ReverberationQualityIndexEnum index)
        {
            Value = value;
            IsValid = isValid;
            Index = index;
        }

        public double Value { get; }
        public bool IsValid { get; }
        public ReverberationQualityIndexEnum Index { get; }
    }
}
