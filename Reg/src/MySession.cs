/*
 * Wraps one accepted client socket with a byte queue that the receive loop appends to. GetBuffer
 * takes a slice out of that queue, while Send and Close act directly on the socket.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

namespace Reg
{
    public class MySession
    {
        public Socket TcpSocket;
        public List<byte> m_Buffer = new List<byte>();


        public void Send(byte[] buf)
        {
            if (buf != null)
                TcpSocket.Send(buf);
        }

        public string GetIp()
        {
            IPEndPoint ip =(IPEndPoint)TcpSocket.RemoteEndPoint;
            return ip.Address.ToString();
        }

        public void Close()
        {
            TcpSocket.Shutdown(SocketShutdown.Both);
        }

        public byte[] GetBuffer(int startIndex, int size)
        {
            byte[] bt = new byte[size];
            m_Buffer.CopyTo(startIndex, bt, 0, size);
            // Drops the copied bytes and everything before them: with startIndex 2 and size 3,
            // bytes 2 to 4 are returned and bytes 0 to 4 are removed.
            m_Buffer.RemoveRange(0, (startIndex + size));
            return bt;
        }

        public void AddQueue(byte[] buffer)
        {
            m_Buffer.AddRange(buffer);
        }

        public void ClearQueue()
        {
            m_Buffer.Clear();
        }

    }
}
