// Loads the log4net configuration, then passes the command-line arguments to Rs232Forwarder.main.
log4net.Config.XmlConfigurator.Configure();
TcpSerSharp.tcpser4j.Rs232Forwarder.main(args);
