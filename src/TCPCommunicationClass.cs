/*
 * Manages two TCP connections to one host: a command connection for request/reply exchanges and a
 * data connection that is read continuously in the background. PortOpen pings the host, connects
 * both ports and starts the asynchronous read loop, which appends incoming bytes to r_d.
 * str_tcp_send marshals a structure into bytes, writes it on the command stream and passes any
 * reply to data_analysis. PortOpen must succeed before sending. PortClose, which Dispose and the
 * finalizer also run, closes both streams and clients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

public class TCPCommunicationClass : IDisposable
{
    public enum PORT_ERROR
    {
        PORT_OPEN_OK,
        PING_ERROR,
        STREAM_ERROR,
        HANDLE_ERROR
    }

    private const int COMMAND_PORT = 55500;
    private const int DATA_PORT = 55501;

    private TcpClient cmd_tcp = new TcpClient();
    private TcpClient data_tcp = new TcpClient();

    private NetworkStream cmd_ns;
    private NetworkStream data_ns;

    /// <summary>
    /// Each asynchronous read lands here, up to 128 KiB at a time, and is copied into r_d before
    /// the next read is posted.
    /// </summary>
    private byte[] rec_data = new byte[128 * 1024];
    /// <summary>
    /// Accumulates every byte from the data port; the receive callback locks on this list, so
    /// readers elsewhere should lock on it too.
    /// </summary>
    public List<byte> r_d = new List<byte>();

    /// <summary>
    /// Static, so command exchanges are serialized across all instances, not just within one.
    /// </summary>
    private static readonly object CmdTcplockObject = new object();
    public Action<byte[]> data_analysis;
    public bool str_tcp_send(object obj, int length)
    {
        lock (CmdTcplockObject)
        {
            byte[] sendBytes = new byte[length];

            GCHandle pinnedPacket = GCHandle.Alloc(sendBytes, GCHandleType.Pinned);
            // Copies the structure's unmanaged layout into the pinned array; length must be at
            // least the marshaled size of obj.
            Marshal.StructureToPtr(obj, pinnedPacket.AddrOfPinnedObject(), false);

            // The buffer is released even when the send or the reply handler throws.
            try
            {
                return tcp_send(sendBytes);
            }
            finally
            {
                pinnedPacket.Free();
            }
        }
    }

    private bool tcp_send(byte[] sendBytes)
    {
        try
        {
            cmd_ns.Write(sendBytes, 0, sendBytes.Length);
        }
        catch (Exception)
        {
            return false;
        }
        // Spins for up to 100 ms waiting for the first reply bytes and returns false if none
        // arrive.
        DateTime st = DateTime.Now;
        while (!cmd_ns.DataAvailable)
        {
            if (DateTime.Now > st.AddMilliseconds(100))
            {
                return false;
            }
            else
            {
                continue;
            }
        }

        MemoryStream ms = new MemoryStream(4096);
        byte[] buffer = new byte[4096];
        // Collects only what is already buffered: reading stops once DataAvailable is false or a
        // read returns 0 because the peer closed.
        do
        {
            int count = cmd_ns.Read(buffer, 0, buffer.Length);
            if (count == 0) break;
            ms.Write(buffer, 0, count);

        } while (cmd_ns.DataAvailable);

        byte[] _recByte = ms.ToArray();
        ms.Close();

        if (_recByte.Count() > 0)
        {
            data_analysis(_recByte);
            return true;
        }

        return false;
    }

    public bool IsPortOpen()
    {
        // Open is judged only by whether the data stream is set, which PortOpen sets on success
        // and PortClose clears.
        return data_ns != null;
    }

    private void dataReceiveCallback(IAsyncResult ar)
    {
        // If EndRead throws, size stays -1. Neither that nor a zero-byte read posts another read,
        // so the receive loop ends.
        int size = -1;
        try
        {
            size = data_ns.EndRead(ar);
            lock (r_d)
            {
                byte[] temp_byte = new byte[size];
                Buffer.BlockCopy(rec_data, 0, temp_byte, 0, size);

                r_d.AddRange(temp_byte);
            }
        }
        catch (Exception)
        {
        }

        if (size > 0)
        {
            data_ns.BeginRead(rec_data, 0, rec_data.Length, dataReceiveCallback, null);
        }
    }

    public PORT_ERROR PortOpen(String MMS_IPAdrs)
    {
        using (Ping ping = new Ping())
        {
            PingReply reply;
            try
            {
                reply = ping.Send(MMS_IPAdrs, 1000);
            }
            catch
            {
                return PORT_ERROR.PING_ERROR;
            }
            if (reply.Status == IPStatus.Success)
            {
                try
                {
                    // New clients are created on every call, so PortOpen can run again after
                    // PortClose.
                    cmd_tcp = new TcpClient();
                    data_tcp = new TcpClient();

                    IAsyncResult cmdHandle = cmd_tcp.BeginConnect(MMS_IPAdrs, COMMAND_PORT, null, null);
                    IAsyncResult dataHandle = data_tcp.BeginConnect(MMS_IPAdrs, DATA_PORT, null, null);

                    // The waits run one after the other, each up to 2 s, so a failed connect can
                    // take about 4 s.
                    bool cmd_success = cmdHandle.AsyncWaitHandle.WaitOne(2000);
                    bool data_success = dataHandle.AsyncWaitHandle.WaitOne(2000);

                    if (cmd_success & data_success)
                    {
                        data_ns = data_tcp.GetStream();
                        cmd_ns = cmd_tcp.GetStream();
                        data_ns.BeginRead(rec_data, 0, rec_data.Length, dataReceiveCallback, null);
                        return PORT_ERROR.PORT_OPEN_OK;
                    }
                    else
                    {
                        return PORT_ERROR.HANDLE_ERROR;
                    }
                }
                catch (Exception)
                {
                    return PORT_ERROR.STREAM_ERROR;
                }
            }
            else
            {
                return PORT_ERROR.PING_ERROR;
            }
        }
    }

    public void PortClose()
    {
        if (data_ns != null)
        {
            data_ns.Close();
            data_ns.Dispose();
        }
        data_tcp.Close();

        if (cmd_ns != null)
        {
            cmd_ns.Close();
            cmd_ns.Dispose();
        }
        cmd_tcp.Close();
        // Clearing the fields makes IsPortOpen report closed and lets a repeated PortClose skip
        // the streams.
        data_ns = null;
        cmd_ns = null;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        PortClose();
    }

    ~TCPCommunicationClass()
    {
        Dispose(false);
    }
}
