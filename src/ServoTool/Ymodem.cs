namespace Ymodem
{
    /// <summary>
    /// Only declared as a MainWindow field; the firmware update window runs YModem itself.
    /// </summary>
    public class Ymodem
    {
    }
}
