TcpSerSharp.tcpser4j.Rs232Forwarder.main(args);
