using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

// The controller is a device: these listeners on 127.0.0.1 stand where it would be.
public class TcpLinkTests
{
    static TcpListener Listen(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        return listener;
    }

    static void WaitFor(Func<bool> condition)
    {
        // Polls every 10 ms for at most 200 tries, about two seconds, and returns either way,
        // leaving the following assertion to report a timeout.
        for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
    }

    [Fact]
    public void OpensBothPortsSendsCommandsAndCollectsDataFrames()
    {
        TcpListener cmd = Listen(55500), data = Listen(55501);
        var tcp = new TCPCommunicationClass();
        try
        {
            Assert.Equal(TCPCommunicationClass.PORT_ERROR.PORT_OPEN_OK, tcp.PortOpen("127.0.0.1"));
            Assert.True(tcp.IsPortOpen());
            using (TcpClient device = cmd.AcceptTcpClient())
            using (TcpClient dataDevice = data.AcceptTcpClient())
            {
                // The controller answers a command on the command port; the reply goes to data_analysis.
                byte[] reply = null;
                // Replies read from the command port reach the test only through this
                // data_analysis callback.
                tcp.data_analysis = bytes => reply = bytes;
                var answer = new Thread(() =>
                {
                    var buffer = new byte[8];
                    NetworkStream stream = device.GetStream();
                    int read = 0;
                    while (read < 8) read += stream.Read(buffer, read, 8 - read);
                    // Byte 4 is changed before the echo so that the reply can be told apart from
                    // the request.
                    buffer[4] = 0x5A;
                    stream.Write(buffer, 0, 8);
                });
                answer.Start();
                var header = new CMD_HEADER { cmd = 289, Length = 8, module = 1 };
                Assert.True(tcp.str_tcp_send(header, 8));
                answer.Join();
                // 289 is 0x0121, so the first two bytes are 0x21 and 0x01, low byte first, and
                // byte 4 carries the listener's 0x5A.
                Assert.Equal(new byte[] { 0x21, 0x01, 8, 0, 0x5A, 0, 0, 0 }, reply);

                // Bytes on the data port are collected in r_d for CmdAnalysis.
                dataDevice.GetStream().Write(new byte[] { 0x1B, 0x0B, 0x34, 0x02 }, 0, 4);
                // r_d fills in the background, so it is read under its own lock.
                WaitFor(() => { lock (tcp.r_d) return tcp.r_d.Count == 4; });
                lock (tcp.r_d) Assert.Equal(new byte[] { 0x1B, 0x0B, 0x34, 0x02 }, tcp.r_d.ToArray());

                // A command the controller does not answer fails.
                Assert.False(tcp.str_tcp_send(header, 8));
            }
            tcp.PortClose();
            Assert.False(tcp.IsPortOpen());
        }
        finally
        {
            tcp.Dispose();
            cmd.Stop();
            data.Stop();
        }
    }

    [Fact]
    public void DataReadCollectsWholeBlocksAndGivesNullForAnUnansweredTail()
    {
        TcpListener cmd = Listen(55500), data = Listen(55501);
        var tcp = new TCPCommunicationClass();
        try
        {
            Assert.Equal(TCPCommunicationClass.PORT_ERROR.PORT_OPEN_OK, tcp.PortOpen("127.0.0.1"));
            using (TcpClient device = cmd.AcceptTcpClient())
            using (data.AcceptTcpClient())
            {
                // CommandClass joined as MainWindow joins it (its link and the reply handler),
                // without the window that WPF would need.
                var command = (CommandClass)FormatterServices.GetUninitializedObject(typeof(CommandClass));
                typeof(CommandClass).GetField("tcpCom", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, tcp);
                tcp.data_analysis = command.CommandReceiveAnalysis;

                // The controller answers two F1 reads, each with a full 512-byte block of its
                // number, then falls silent.
                var answer = new Thread(() =>
                {
                    NetworkStream stream = device.GetStream();
                    for (byte block = 1; block <= 2; block++)
                    {
                        // Each request is read as 528 bytes, and the reply keeps its first 16
                        // bytes and fills the other 512 with the block number.
                        var frame = new byte[528];
                        int read = 0;
                        while (read < frame.Length) read += stream.Read(frame, read, frame.Length - read);
                        for (int i = 16; i < frame.Length; i++) frame[i] = block;
                        stream.Write(frame, 0, frame.Length);
                    }
                });
                answer.Start();
                int progress = 0;
                List<byte> bytes = command.DataRead(0, 0x90F00000, 600, ref progress);
                answer.Join();
                // 600 bytes need two 512-byte blocks, so 1024 bytes come back without the 16
                // header bytes of each reply: byte 511 ends block 1 and byte 512 starts block 2.
                Assert.Equal(1024, bytes.Count);
                Assert.Equal(1, bytes[511]);
                Assert.Equal(2, bytes[512]);

                // No thread answers now, so this read is expected to give null.
                Assert.Null(command.DataRead(0, 0x90F00000, 100, ref progress));
            }
        }
        finally
        {
            tcp.Dispose();
            cmd.Stop();
            data.Stop();
        }
    }

    [Fact]
    public void NoControllerListeningIsNotAConnection()
    {
        var tcp = new TCPCommunicationClass();
        // Nothing listens on either port here, so PortOpen must not report success.
        Assert.NotEqual(TCPCommunicationClass.PORT_ERROR.PORT_OPEN_OK, tcp.PortOpen("127.0.0.1"));
        Assert.False(tcp.IsPortOpen());
        tcp.Dispose();
    }
}
