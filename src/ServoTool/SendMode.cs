namespace ServoTool
{
    /// <summary>
    /// How text to send is read (Utilities.ToSpecifiedText).
    /// </summary>
    public enum SendMode
    {
        String,
        Hex,
        Character
    }
}
