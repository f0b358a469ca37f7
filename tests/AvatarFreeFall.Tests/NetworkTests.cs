/*
 * Plays LIVE and system-link games by creating or joining NetworkSessions for the other gamers.
 * The tests then drive this machine's menus and frames and read NetworkHandler and GameScreen
 * state. HostAGame takes a paid host from the menu through the lobby into a networked GameScreen.
 * LeaveLIVE must run in every finally: trial mode, sign-ins, open sessions and the handler's
 * connection are static and shared with every later test.
 */
using System.Collections.Generic;
using System.Reflection;
using GameplayComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Screens;
using Shapes;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// LIVE play, once a test has paid for the game and signed a gamer in.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// The paid, signed-in host creates a LIVE game from the menu, the guests join it and
        /// the host presses Start. Returns the guests' sessions and the game screen.
        /// </summary>
        private static GameScreen HostAGame(List<NetworkSession> guests, params string[] names)
        {
            Guide.IsTrialMode = false;
            SignedInGamer.SignIn("Host", PlayerIndex.One);
            // Paid: the menu has no Purchase item.
            ToMainMenu();
            Choose(1);
            Top<LIVEGameScreen>();
            // On the LIVE screen the second item creates a session with this machine as host. The
            // first item searches, as the join test below uses it.
            Choose(1);
            Top<LIVELobby>();

            for (int i = 0; i < names.Length; i++)
            {
                // Guests take controllers Two, Three and on. Each joins the first session found,
                // and the host's session is the only one open.
                SignedInGamer guest = SignedInGamer.SignIn(names[i], PlayerIndex.Two + i);
                guests.Add(NetworkSession.Join(NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { guest }, null)[0]));
            }
            // One frame lets NetworkHandler see the joins before the player count is read.
            Frame(true);
            Assert.Equal(1 + names.Length, NetworkHandler.PlayerCount);

            Press(Keys.Enter);
            // The game screen can take several frames to appear after Start. The loop waits at
            // most 400 frames before the assert fails.
            for (int i = 0; i < 400 && !(ScreenStorage.PeekScreen() is GameScreen); i++)
                Frame();
            Assert.True(Private<bool>(Top<GameScreen>(), "m_bNetworked"));
            return Top<GameScreen>();
        }

        private static void LeaveLIVE(List<NetworkSession> sessions)
        {
            // Disconnect runs only while the handler still reports a session, so a test that
            // failed early can still clean up.
            if (NetworkHandler.IsNetworked)
                NetworkHandler.Disconnect();
            foreach (NetworkSession session in sessions)
                session.Dispose();
            // Signing everyone out and restoring trial mode returns to the state the other test
            // classes expect.
            Gamer.SignedIn.Clear();
            Guide.IsTrialMode = true;
        }

        [Fact]
        public void AHostCreatesAGamePlaysWithAGuestAndReadsTheGuestsPackets()
        {
            List<NetworkSession> guests = new List<NetworkSession>();
            try
            {
                HostAGame(guests, "Guest");
                NetworkSession guestSession = guests[0];

                // The guest's machine sends one frame of its fall, as NetworkHandler.SendData lays
                // it out for a gamer who is not the host.
                PacketWriter packet = new PacketWriter();
                // The fields must match the reader's order exactly, or every later value shifts.
                // In order: two flags, a count, a flag, and 14 position and orientation pairs, one
                // per body part. Then come 28 more vectors, a byte, and finally the curled flag,
                // stick input and score that the asserts read back.
                packet.Write(false);
                packet.Write(true);
                packet.Write(5u);
                packet.Write(false);
                for (int i = 0; i < 14; i++)
                {
                    // Part i sits at height 19000 - i, so part 0 comes back as (1, 19000, 2).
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
                // A single frame is enough for the host to receive and unpack the packet.
                Frame();

                // The host is slot 0, so the only guest's data is in slot 1.
                PlayerGameData data = NetworkHandler.PlayerData[1];
                Assert.Equal(new Vector3(1, 19000, 2), data.positions[0]);
                Assert.True(data.isCurled);
                Assert.Equal(new Vector2(0.5f, -1), data.stickInput);
                Assert.Equal(350, data.score);
            }
            finally
            {
                LeaveLIVE(guests);
            }
        }

        [Fact]
        public void ASpectatorWhoseWatchedPlayerLeavesWatchesARemainingOne()
        {
            List<NetworkSession> guests = new List<NetworkSession>();
            try
            {
                GameScreen game = HostAGame(guests, "Leaver", "Stayer");
                // This machine spectates, as after joining in progress; no one left is still
                // falling (no packet has come), and it watches the first guest.
                List<AvatarDoll> players = Private<List<AvatarDoll>>(game, "m_playerRep");
                // Clearing slot 0 takes this machine's own doll out of play.
                players[0] = null;
                typeof(GameScreen).GetField("m_iWatchingPlayer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, 1);

                // Disposing the first guest's session is that guest leaving. The following frames
                // let the handler and the game screen react.
                guests[0].Dispose();
                Frame();
                Frame(true);

                // The leaver's slot is cleared, and the watch moves on to slot 2, the remaining
                // guest.
                Assert.Null(players[1]);
                Assert.Equal(2, Private<int>(game, "m_iWatchingPlayer"));
            }
            finally
            {
                LeaveLIVE(guests);
            }
        }

        [Fact]
        public void AGuestJoinsTheChosenGameOfANewSearchAndAResetWaitsForTheLobby()
        {
            List<NetworkSession> hosts = new List<NetworkSession>();
            try
            {
                Guide.IsTrialMode = false;
                SignedInGamer.SignIn("Player", PlayerIndex.One);
                for (int i = 0; i < 3; i++)
                    hosts.Add(NetworkSession.Create(NetworkSessionType.PlayerMatch, new[] { SignedInGamer.SignIn("Host" + i, PlayerIndex.Two + i) }, 4, 0, null));

                // Browse to the third game and back out; two games close before the next search.
                ToMainMenu();
                Choose(1);
                Press(Keys.A);
                Press(Keys.Down);
                Press(Keys.Down);
                Press(Keys.B);
                hosts[1].Dispose();
                hosts[2].Dispose();
                // Backing out must drop the browsed position. The fresh search lists only the
                // first host, and the second A joins it as a guest.
                Press(Keys.A);
                Press(Keys.A);
                Top<LIVELobby>();
                Assert.False(NetworkHandler.IsHost);

                // The host plays on while this machine resets its lobby state.
                hosts[0].StartGame();
                // After the reset, GetState keeps reporting Lobby while GetPureState gives the
                // session's real state. This lasts until the session has gone back to the lobby.
                NetworkHandler.ResetLobbyState();
                NetworkHandler.Update(false);
                Assert.Equal(NetworkSessionState.Playing, NetworkHandler.GetPureState());
                Assert.Equal(NetworkSessionState.Lobby, NetworkHandler.GetState());

                // Ending the game and updating lets the reset clear, so the next StartGame shows
                // as Playing.
                hosts[0].EndGame();
                NetworkHandler.Update(false);
                hosts[0].StartGame();
                Assert.Equal(NetworkSessionState.Playing, NetworkHandler.GetState());
            }
            finally
            {
                LeaveLIVE(hosts);
            }
        }

        [Fact]
        public void TheOldMenuLeavesItsSessionWhenASecondGamerJoinsAndPlays()
        {
            List<NetworkSession> guests = new List<NetworkSession>();
            try
            {
                SignedInGamer.SignIn("Host", PlayerIndex.One);
                ToMainMenu();
                // Popping the main menu first leaves the constructed old menu alone on the screen
                // stack.
                ScreenStorage.PopScreen();
                new OldMenuScreen(Sim);
                Press(Keys.A);

                SignedInGamer guest = SignedInGamer.SignIn("Guest", PlayerIndex.Two);
                // The guest finds and joins the system-link session that A on the old menu opened.
                guests.Add(NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, new[] { guest }, null)[0]));
                Frame();
                Frame();

                Top<GameScreen>();
                // Once the game starts, a search no longer finds the session.
                Assert.Empty(NetworkSession.Find(NetworkSessionType.SystemLink, new[] { guest }, null));
            }
            finally
            {
                LeaveLIVE(guests);
            }
        }
    }
}
