using GameplayComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Screens;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// LIVE play, once a test has paid for the game and signed a gamer in.
    /// </summary>
    public class NetworkTests
    {
        [Fact]
        public void AHostCreatesAGamePlaysWithAGuestAndReadsTheGuestsPackets()
        {
            NetworkSession guestSession = null;
            Guide.IsTrialMode = false;
            SignedInGamer.SignIn("Host", PlayerIndex.One);
            try
            {
                // Paid: the menu has no Purchase item.
                ToMainMenu();
                Choose(1);
                Top<LIVEGameScreen>();
                Choose(1);
                Top<LIVELobby>();

                SignedInGamer guest = SignedInGamer.SignIn("Guest", PlayerIndex.Two);
                guestSession = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { guest }, null)[0]);
                Frame(true);
                Assert.Equal(2, NetworkHandler.PlayerCount);

                Press(Keys.Enter);
                for (int i = 0; i < 400 && !(ScreenStorage.PeekScreen() is GameScreen); i++)
                    Frame();
                Assert.True(Private<bool>(Top<GameScreen>(), "m_bNetworked"));

                // The guest's machine sends one frame of its fall, as NetworkHandler.SendData lays
                // it out for a gamer who is not the host.
                PacketWriter packet = new PacketWriter();
                packet.Write(false);
                packet.Write(true);
                packet.Write(5u);
                packet.Write(false);
                for (int i = 0; i < 14; i++)
                {
                    packet.Write(new Vector3(1, 19000 - i, 2));
                    packet.Write(Quaternion.Identity);
                }
                for (int i = 0; i < 28; i++)
                    packet.Write(new Vector3(0, -100, 0));
                packet.Write((byte)0);
                packet.Write(true);
                packet.Write(new Vector2(0.5f, -1));
                packet.Write(350);
                guestSession.LocalGamers[0].SendData(packet, SendDataOptions.None);
                Frame();

                PlayerGameData data = NetworkHandler.PlayerData[1];
                Assert.Equal(new Vector3(1, 19000, 2), data.positions[0]);
                Assert.True(data.isCurled);
                Assert.Equal(new Vector2(0.5f, -1), data.stickInput);
                Assert.Equal(350, data.score);
            }
            finally
            {
                NetworkHandler.Disconnect();
                if (guestSession != null)
                    guestSession.Dispose();
                Gamer.SignedIn.Clear();
                Guide.IsTrialMode = true;
            }
        }
    }
}
