namespace TcpSerSharp.hayes
{
    /// <summary>
    /// The DTE side of a modem. DCD is the modem's carrier as the DTE sees it; DTR is the DTE's.
    /// </summary>
    public interface IDcePort : IModemPort
    {
        bool Dcd { get; set; }

        bool Dtr { get; }

        void AddEventListener(IDceEventListener lsnr);

        void RemoveEventListener(IDceEventListener listener);
    }
}
