namespace TcpSerSharp.hayes
{
    /// <summary>
    /// The telephone-line side of a modem. Dropping DTR hangs the line up.
    /// </summary>
    public interface ILinePort : IModemPort
    {
        bool Dtr { get; set; }

        void AddEventListener(ILineEventListener lsnr);

        void RemoveEventListener(ILineEventListener listener);
    }
}
