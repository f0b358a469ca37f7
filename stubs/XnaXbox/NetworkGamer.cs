// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net gamers and packets: NetworkGamer,
// LocalNetworkGamer, PacketReader and PacketWriter. Every gamer in an in-process session is some
// view's LocalNetworkGamer, and all views share the same gamer objects, so a gamer is the same
// object wherever it is seen. Packets are delivered in memory, at once and in order.
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A gamer in a network session.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(SharedSession session, SignedInGamer signedInGamer)
            : base(signedInGamer.Gamertag, AvatarDescription.GetFromGamer(signedInGamer))
        {
            Session = session;
        }

        internal SharedSession Session { get; private set; }

        public bool IsHost
        {
            get { return Session.Host == this; }
        }

        public bool IsReady { get; set; }
    }

    /// <summary>
    /// A gamer playing on the machine whose view of the session holds it in LocalGamers.
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<(NetworkGamer Sender, byte[] Data)> m_inbox = new Queue<(NetworkGamer Sender, byte[] Data)>();

        internal LocalNetworkGamer(SharedSession session, SignedInGamer signedInGamer)
            : base(session, signedInGamer)
        {
        }

        public bool IsDataAvailable
        {
            get { return m_inbox.Count > 0; }
        }

        /// <summary>
        /// Sends the writer's bytes to every gamer in the session, this one included, and empties
        /// the writer. Every option is delivered the same way: at once and in order.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            MemoryStream stream = (MemoryStream)data.BaseStream;
            byte[] packet = stream.ToArray();
            stream.SetLength(0);
            foreach (LocalNetworkGamer gamer in Session.Gamers)
            {
                gamer.m_inbox.Enqueue((this, packet));
            }
        }

        /// <summary>
        /// Replaces the reader's contents with the oldest packet received and rewinds it. Returns
        /// the packet's length in bytes.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            (NetworkGamer Sender, byte[] Data) packet = m_inbox.Dequeue();
            MemoryStream stream = (MemoryStream)data.BaseStream;
            stream.SetLength(0);
            stream.Write(packet.Data, 0, packet.Data.Length);
            stream.Position = 0;
            sender = packet.Sender;
            return packet.Data.Length;
        }
    }

    /// <summary>
    /// Packet contents to send, built with the BinaryWriter methods.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        public void Write(Quaternion value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
            Write(value.W);
        }
    }

    /// <summary>
    /// A received packet, read with the BinaryReader methods.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }
    }
}
