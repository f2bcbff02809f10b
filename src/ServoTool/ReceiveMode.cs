namespace ServoTool
{
    /// <summary>
    /// How received bytes are shown (Utilities.BytesToText).
    /// </summary>
    public enum ReceiveMode
    {
        Text,
        Hex,
        Decimal,
        Octal,
        Binary
    }
}
