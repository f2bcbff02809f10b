namespace ServoTool
{
    /// <summary>
    /// Only declared as a MainWindow field; nothing uses a member of it.
    /// </summary>
    public class PlotViewModel
    {
    }
}
