/*
 * Runs a multiplayer session for up to four gamers and mirrors each gamer's body state into one of
 * four PlayerGameData slots. CreateSession, CreatePrivateSession, JoinSession or
 * JoinInvitedSession opens the session and hooks its events, and the join and leave handlers keep
 * the slots mapped to gamers. Each Update sends one packet per local gamer through SendData, pumps
 * the session, then passes each packet from another gamer to ReadData, which must read fields in
 * SendData's order. A per-sender counter drops stale packets, and full body snapshots travel only
 * on every fifth counter value.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Avatar;
using System.ComponentModel.Design;
#endregion

namespace GameplayComponents
{
    /// <summary>
    /// Network-side state of one gamer slot. The four per-body lists each hold fourteen entries,
    /// which SendData writes and ReadData overwrites in place, so both ends must use the same
    /// count.
    /// </summary>
    public class PlayerGameData
    {
        public bool isNewData;
        public bool isLoaded;
        public NetworkGamer playerID;
        public List<Vector3> positions;
        public List<Quaternion> orientations;
        public List<Vector3> linearVelocities;
        public List<Vector3> angularVelocities;
        public bool isCurled;
        public Vector2 stickInput;
        public AvatarHandler avatarHandler;
        /// <summary>
        /// Highest packet counter accepted from this gamer; ReadData treats a packet whose counter
        /// is not above it as stale.
        /// </summary>
        public uint numSend;
        /// <summary>
        /// Highest counter whose full snapshot was accepted. It lets snapshot fields and light
        /// fields be deduplicated separately.
        /// </summary>
        public uint numSendImportant;
        public bool hasEnded;
        public int score;
        public List<Vector3> ParticlesGen;
        /// <summary>
        /// ReadData sets this to true when every received position and velocity is the zero vector;
        /// orientations are not checked.
        /// </summary>
        public bool isUnimportant;
        public PlayerGameData() { }
        /// <summary>
        /// Empties the slot: no gamer, no handler, zeroed body lists and a score of -1.
        /// </summary>
        public void Init()
        {
            ParticlesGen = new List<Vector3>();
            hasEnded = false;
            numSend = 0;
            numSendImportant = 0;
            isNewData = false;
            isLoaded = false;
            playerID = null;
            avatarHandler = null;
            positions = new List<Vector3>();
            orientations = new List<Quaternion>();
            linearVelocities = new List<Vector3>();
            angularVelocities = new List<Vector3>();
            for (int i = 0; i < 14; ++i)
            {
                positions.Add(new Vector3());
                orientations.Add(new Quaternion());
                linearVelocities.Add(new Vector3());
                angularVelocities.Add(new Vector3());
            }
            score = -1;
            isUnimportant = true;
        }
    }
    public static class NetworkHandler
    {
        public static bool Ending { get; set; }

        /// <summary>
        /// Full snapshots go out when the counter is a multiple of this value: counters 5, 10, 15
        /// and so on.
        /// </summary>
        const int SKIP_FRAMES = 5;
        /// <summary>
        /// The same session type is used both to create sessions and to search for them.
        /// </summary>
        public static NetworkSessionType AVAILTYPE = NetworkSessionType.PlayerMatch;

        static NetworkSession m_networkSession;
        static AvatarFreeFall.Game1 m_game;
        static PacketReader m_packetReader;
        static PacketWriter m_packetWriter;

        static int m_levelCode;

        //Gamer info
        static List<PlayerGameData> m_playerData;
        /// <summary>
        /// While this is true, GetState reports Lobby whatever the real session state is. Update
        /// clears it once the session itself reaches Lobby.
        /// </summary>
        static bool m_bWaitingLobbyState;
        static bool m_bAcceptingInvite;
        /// <summary>
        /// Sent with every in-game packet and incremented once per SendData call. Receivers compare
        /// it with numSend and numSendImportant.
        /// </summary>
        static uint m_iCounter = 0u;

        /// <summary>
        /// Countdown in milliseconds. Update lowers it while Ending is set, and ReadData replaces
        /// it with the value a real host sends.
        /// </summary>
        static int m_iEndTime;
        /// <summary>
        /// The session-ended event sets this so that the next Update disconnects.
        /// </summary>
        static bool m_bEndSession;

        // Network static data
        static AvailableNetworkSessionCollection m_availableSessions;
        /// <summary>
        /// Must run before any other member. It creates the packet buffers and the four slots, and
        /// it subscribes to invite acceptance.
        /// </summary>
        public static void Init(AvatarFreeFall.Game1 game)
        {
            m_networkSession = null;
            m_game = game;
            m_packetReader = new PacketReader();
            m_packetWriter = new PacketWriter();
            m_levelCode = -1;
            m_playerData = new List<PlayerGameData>();
            for (int i = 0; i < 4; ++i)
            {
                m_playerData.Add(new PlayerGameData());
                m_playerData[i].Init();
            }
            Ending = false;
            m_bWaitingLobbyState = true;
            m_bAcceptingInvite = false;
            NetworkSession.InviteAccepted += InviteAcceptedEventHandler;
            m_iEndTime = 100000;
            m_bEndSession = false;
        }
        public static bool IsInvited()
        {
            return m_bAcceptingInvite;
        }
        /// <summary>
        /// Starts a new round while keeping each slot's gamer, handler and isLoaded. numSend and
        /// numSendImportant go back to 0 so that packets carrying low counters again are not
        /// rejected as stale.
        /// </summary>
        public static void ResetCounterData()
        {
            for (int i = 0; i < m_playerData.Count; ++i)
            {
                m_playerData[i].ParticlesGen = new List<Vector3>();
                m_playerData[i].hasEnded = false;
                m_playerData[i].numSend = 0;
                m_playerData[i].numSendImportant = 0;
                m_playerData[i].isNewData = false;
                m_playerData[i].positions = new List<Vector3>();
                m_playerData[i].orientations = new List<Quaternion>();
                m_playerData[i].linearVelocities = new List<Vector3>();
                m_playerData[i].angularVelocities = new List<Vector3>();
                for (int j = 0; j < 14; ++j)
                {
                    m_playerData[i].positions.Add(new Vector3());
                    m_playerData[i].orientations.Add(new Quaternion());
                    m_playerData[i].linearVelocities.Add(new Vector3());
                    m_playerData[i].angularVelocities.Add(new Vector3());
                }
                m_playerData[i].score = -1;
            }
            Ending = false;
        }
        /// <summary>
        /// Returns everyone to the lobby. Slots are reset but keep their gamer, handler and last
        /// score; Init also clears isLoaded. The host ends the game, and the counter and end timer
        /// restart. m_bWaitingLobbyState makes GetState report Lobby until the session really gets
        /// there.
        /// </summary>
        public static void ResetLobbyState()
        {
            Ending = false;
            for (int i = 0; i < m_playerData.Count; ++i)
            {
                NetworkGamer gamer = m_playerData[i].playerID;
                AvatarHandler handler = m_playerData[i].avatarHandler;
                int score = m_playerData[i].score;
                m_playerData[i].Init();
                m_playerData[i].playerID = gamer;
                m_playerData[i].avatarHandler = handler;
                m_playerData[i].score = score;
            }
            m_levelCode = -1;
            if (IsHost)
            {
                m_networkSession.EndGame();
            }
            m_iCounter = 0;
            IsLoading = false;
            m_bWaitingLobbyState = true;
            m_iEndTime = 100000;
        }
        public static List<PlayerGameData> PlayerData
        {
            get
            {
                return m_playerData;
            }
        }
        public static bool IsNetworked
        {
            get
            {
                return (m_networkSession != null);
            }
        }
        /// <summary>
        /// Returns the slot of the first local gamer found in m_playerData, or 0 when none is
        /// mapped.
        /// </summary>
        public static int MyIndex
        {
            get
            {
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    for (int i = 0; i < m_playerData.Count; ++i)
                    {
                        if (m_playerData[i].playerID == gamer)
                        {
                            return i;
                        }
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// Parses one packet in SendData's field order. Fields are read even when their values are
        /// thrown away, which keeps the reader aligned with the layout; for example, a stale
        /// counter still consumes hasEnded and the host's end time. The level code and end time are
        /// applied only when the sender really is the session host.
        /// </summary>
        public static void ReadData(PacketReader reader, NetworkGamer sender)
        {
            Boolean isHost = reader.ReadBoolean();
            bool gameStarted = reader.ReadBoolean();
            // The packet's own host flag is not enough on its own; it must agree with the sender's
            // role in the session.
            bool senderIsHost = isHost && sender != null && sender.IsHost;
            PlayerGameData sendingData = null;
            for (int i = 0; i < PlayerData.Count; ++i)
            {
                if (sender == PlayerData[i].playerID)
                {
                    sendingData = PlayerData[i];
                }
            }
            // The level code is present whenever the writer claimed to be host and in the lobby,
            // so it is read even when it is then ignored.
            if (isHost && !gameStarted)
            {
                int levelCode = reader.ReadInt32();
                if (senderIsHost)
                {
                    m_levelCode = levelCode;
                }
            }
            if (sendingData != null)
            {
                if (gameStarted)
                {
                    uint counter = reader.ReadUInt32();
                    if (counter > sendingData.numSend)
                    {
                        sendingData.hasEnded = reader.ReadBoolean();
                        // Remote end flags can start the ending only after this machine has sent
                        // more than 1000 in-game packets. From then on, Ending stays true until a
                        // reset.
                        if (m_iCounter > 1000)
                        {
                            Ending = sendingData.hasEnded || Ending;
                        }
                        if (isHost)
                        {
                            int endTime = reader.ReadInt32();
                            if (senderIsHost)
                            {
                                m_iEndTime = endTime;
                            }
                        }
                    }
                    else
                    {
                        reader.ReadBoolean();
                        if (isHost)
                        {
                            reader.ReadInt32();
                        }
                    }
                    // A sender that has ended writes nothing after its flags, so nothing more is
                    // read.
                    if (!sendingData.hasEnded)
                    {
                        // The sender writes a snapshot when its counter is a multiple of
                        // SKIP_FRAMES, so the same test tells whether one is present. The second
                        // test skips a repeated snapshot: counter 10 with numSendImportant 5 is
                        // read, while a later packet with counter 10 is not.
                        if (counter % SKIP_FRAMES == 0 && counter > sendingData.numSendImportant)
                        {
                            // Starts true and is ANDed with each entry, so it ends true only if
                            // every position and velocity was zero.
                            sendingData.isUnimportant = true;
                            sendingData.numSendImportant = counter;
                            for (int i = 0; i < sendingData.positions.Count; ++i)
                            {
                                sendingData.positions[i] = reader.ReadVector3();
                                sendingData.isUnimportant = sendingData.isUnimportant && (sendingData.positions[i] == new Vector3());
                                sendingData.orientations[i] = reader.ReadQuaternion();
                            }
                            for (int i = 0; i < sendingData.linearVelocities.Count; ++i)
                            {
                                sendingData.linearVelocities[i] = reader.ReadVector3();
                                sendingData.isUnimportant = sendingData.isUnimportant && (sendingData.linearVelocities[i] == new Vector3());
                            }
                            for (int i = 0; i < sendingData.angularVelocities.Count; ++i)
                            {
                                sendingData.angularVelocities[i] = reader.ReadVector3();
                                sendingData.isUnimportant = sendingData.isUnimportant && (sendingData.angularVelocities[i] == new Vector3());
                            }
                            sendingData.isNewData = true;
                            sendingData.isLoaded = true;
                        }
                        // The light fields (particles, curl, stick and score) are sent in every
                        // in-game packet from a sender that has not ended.
                        if (counter > sendingData.numSend)
                        {
                            sendingData.numSend = counter;
                            sendingData.ParticlesGen.Clear();
                            // The particle count travels as a single byte.
                            byte particleCount = reader.ReadByte();
                            for (int i = 0; i < particleCount; ++i)
                            {
                                sendingData.ParticlesGen.Add(reader.ReadVector3());
                            }
                            sendingData.isCurled = reader.ReadBoolean();
                            sendingData.stickInput = reader.ReadVector2();
                            sendingData.score = reader.ReadInt32();
                        }
                    }
                }
                else
                {
                    // A lobby packet marks the sender as no longer loaded, which AllPlayersInLobby
                    // waits for.
                    sendingData.isLoaded = false;
                }
            }
        }
        /// <summary>
        /// Writes one packet for a local gamer and sends it without the reliable option. The game
        /// counts as started once the session has left the lobby and IsLoading is false; before
        /// that, the host adds only the level code.
        /// </summary>
        public static void SendData(PacketWriter writer, LocalNetworkGamer gamer)
        {
            writer.Write(m_networkSession.IsHost);
            bool gameStarted = (m_networkSession.SessionState != NetworkSessionState.Lobby) && !IsLoading;
            writer.Write(gameStarted);
            if (m_networkSession.IsHost && !gameStarted)
            {
                writer.Write(m_levelCode);
            }
            if (gameStarted)
            {
                // Incremented before writing, so the first in-game packet after a reset carries 1,
                // which is above the starting numSend of 0.
                m_iCounter++;
                // The slot of this local gamer; FillPlayerList or GamerJoined must already have
                // mapped the gamer.
                PlayerGameData pData = null;
                for (int i = 0; i < PlayerData.Count; ++i)
                {
                    if (gamer == PlayerData[i].playerID)
                    {
                        pData = PlayerData[i];
                    }
                }
                writer.Write(m_iCounter);
                writer.Write(pData.hasEnded);
                if (IsHost)
                {
                    writer.Write(m_iEndTime);
                }
                if (!pData.hasEnded)
                {
                    if ((m_iCounter % SKIP_FRAMES) == 0)
                    {
                        for (int i = 0; i < pData.positions.Count; ++i)
                        {
                            writer.Write(pData.positions[i]);
                            writer.Write(pData.orientations[i]);
                        }
                        for (int i = 0; i < pData.linearVelocities.Count; ++i)
                        {
                            writer.Write(pData.linearVelocities[i]);
                        }
                        for (int i = 0; i < pData.angularVelocities.Count; ++i)
                        {
                            writer.Write(pData.angularVelocities[i]);
                        }
                    }
                    writer.Write((byte)pData.ParticlesGen.Count);
                    for (int i = 0; i < pData.ParticlesGen.Count; ++i)
                    {
                        writer.Write(pData.ParticlesGen[i]);
                    }
                    writer.Write(pData.isCurled);
                    writer.Write(pData.stickInput);
                    writer.Write(pData.score);
                }
            }
            gamer.SendData(writer, SendDataOptions.None);
        }
        public static int LevelCode
        {
            set
            {
                m_levelCode = value;
            }
            get
            {
                return m_levelCode;
            }
        }
        public static int PlayerCount
        {
            get
            {
                return m_networkSession.AllGamers.Count;
            }
        }
        public static GamerCollection<NetworkGamer> AllGamers
        {
            get
            {
                return m_networkSession.AllGamers;
            }
        }
        public static bool IsLoading { get; set; }
        /// <summary>
        /// Runs the network step, then counts the end timer down by the frame's elapsed
        /// milliseconds while Ending is set; from 100000 it reaches 0 after 100 seconds.
        /// </summary>
        public static void Update(TimeTracker gameTime, bool forceSignIn)
        {
            Update(forceSignIn);
            if (Ending)
            {
                m_iEndTime -= gameTime.ElapsedMilli;
            }
        }
        public static int EndTimer
        {
            set
            {
                m_iEndTime = value;
            }
            get
            {
                return m_iEndTime;
            }
        }
        /// <summary>
        /// Each frame runs in this order: deferred disconnect, then send, pump and receive. With no
        /// session, it asks the game to check sign-in only when forceSignIn is set.
        /// </summary>
        public static void Update(bool forceSignIn)
        {
            if (m_bEndSession)
            {
                Disconnect();
                m_bEndSession = false;
                return;
            }
            if (m_networkSession == null)
            {
                if (forceSignIn)
                {
                    m_game.CheckSignIn();
                    return;
                }
                else
                {
                    return;
                }
            }

            if (m_networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    SendData(m_packetWriter, gamer);
                }

                m_networkSession.Update();

                NetworkGamer sender;
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    while (gamer.IsDataAvailable)
                    {
                        gamer.ReceiveData(m_packetReader, out sender);
                        // Packets that this same gamer sent are skipped; packets from other local
                        // gamers are still read.
                        if (sender != gamer)
                        {
                            ReadData(m_packetReader, sender);
                        }
                    }
                }
                // The first real Lobby state after Init or ResetLobbyState ends GetState's forced
                // Lobby report.
                if (m_bWaitingLobbyState && GetPureState() == NetworkSessionState.Lobby)
                {
                    m_bWaitingLobbyState = false;
                }
            }
        }
        /// <summary>
        /// Returns a one-element list holding the signed-in gamer on the active menu controller;
        /// that element is null when no such gamer is signed in.
        /// </summary>
        static List<SignedInGamer> GetGamers()
        {
            PlayerIndex idx = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
            SignedInGamer signedInGamer = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == idx)
                {
                    signedInGamer = gamer;
                }
            }
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            gamers.Add(signedInGamer);
            return gamers;
        }
        /// <summary>
        /// Replaces the cached session list. A failure is swallowed and leaves the previous list in
        /// place.
        /// </summary>
        public static void PollAvailableSessions()
        {
            try
            {
                // Refresh the list of sessions.
                m_availableSessions = NetworkSession.Find(
                                        AVAILTYPE,
                                        GetGamers(),
                                        null);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Joins the cached session at index, hooks its events and maps its gamers to slots.
        /// Returns false when the index is out of range or joining throws.
        /// </summary>
        public static bool JoinSession(int index)
        {
            try
            {
                if (m_availableSessions == null || m_availableSessions.Count <= index)
                {
                    return false;
                }
                m_networkSession = NetworkSession.Join(m_availableSessions[index]);
                HookSessionEvents();
                FillPlayerList();
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Average round trip in milliseconds, built from the seconds and milliseconds parts: 1 s
        /// 250 ms gives 1250. Returns -1 when no measurement is available, when the index is out of
        /// range, or on error.
        /// </summary>
        public static int SessionSpeed(int index)
        {
            try
            {
                if (m_availableSessions == null || m_availableSessions.Count <= index)
                {
                    return -1;
                }
                if (m_availableSessions[index].QualityOfService.IsAvailable)
                {
                    return 1000 * m_availableSessions[index].QualityOfService.AverageRoundtripTime.Seconds + m_availableSessions[index].QualityOfService.AverageRoundtripTime.Milliseconds;
                }
                return -1;
            }
            catch (Exception) { }
            return -1;
        }
        /// <summary>
        /// Leaves any current session first, then joins the invite with the gamer that GetGamers
        /// chooses.
        /// </summary>
        public static bool JoinInvitedSession()
        {
            m_bAcceptingInvite = false;
            if (m_networkSession != null)
            {
                Disconnect();
            }
            try
            {
                m_networkSession = NetworkSession.JoinInvited(GetGamers());
                HookSessionEvents();
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Switches the active menu controller to the invited gamer's pad so that the later
        /// GetGamers call picks that gamer. IsInvited reports the pending invite until
        /// JoinInvitedSession clears it.
        /// </summary>
        public static void InviteAcceptedEventHandler(object sender, InviteAcceptedEventArgs e)
        {
            m_bAcceptingInvite = true;
            ControlManager.ActiveMenuIndex = ControlManager.GetControllerIndex(e.Gamer.PlayerIndex);
        }
        /// <summary>
        /// Public match for four players with no private slots.
        /// </summary>
        public static bool CreateSession()
        {
            try
            {
                m_networkSession = NetworkSession.Create(
                                        AVAILTYPE,
                                        GetGamers(),
                                        4,  // Max players.
                                        0,  // Private slots.
                                        new NetworkSessionProperties());
                HookSessionEvents();
                FillPlayerList();
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Same as CreateSession, but three of the four slots are private.
        /// </summary>
        public static bool CreatePrivateSession()
        {
            try
            {
                m_networkSession = NetworkSession.Create(
                                        AVAILTYPE,
                                        GetGamers(),
                                        4,  // Max players.
                                        3,  // Private slots.
                                        new NetworkSessionProperties());
                HookSessionEvents();
                FillPlayerList();
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Maps session gamers in AllGamers order to slots from 0 upward, gives each a new
        /// AvatarHandler, and empties the remaining slots.
        /// </summary>
        public static void FillPlayerList()
        {
            int i = 0;
            foreach (NetworkGamer gamer in NetworkHandler.AllGamers)
            {
                m_playerData[i].Init();
                m_playerData[i].playerID = gamer;
                m_playerData[i].avatarHandler = new AvatarHandler(gamer);
                i++;
            }
            for (int j = i; j < m_playerData.Count; ++j)
            {
                m_playerData[j].Init();
            }
        }
        public static int NumAvailableSessions()
        {
            if (m_availableSessions == null)
            {
                return 0;
            }
            else
            {
                return m_availableSessions.Count;
            }
        }
        public static string GetServerHostName(int i)
        {
            return m_availableSessions[i].HostGamertag;
        }
        /// <summary>
        /// Shows current gamers over current gamers plus open public slots: 2 in and 1 open gives
        /// 2/3.
        /// </summary>
        public static string OpenCounts(int i)
        {
            int total = m_availableSessions[i].CurrentGamerCount + m_availableSessions[i].OpenPublicGamerSlots;
            return m_availableSessions[i].CurrentGamerCount.ToString() + "/" + total.ToString();
        }
        /// <summary>
        /// The getter is true when any local gamer is ready. The setter only ever sets true, and
        /// only in the lobby; false is ignored.
        /// </summary>
        public static bool Ready
        {
            get
            {
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    if (gamer.IsReady)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    if (value && m_networkSession.SessionState == NetworkSessionState.Lobby)
                    {
                        gamer.IsReady = value;
                    }
                }
            }
        }
        /// <summary>
        /// True once no tracked gamer still in the session is marked loaded, meaning each has sent
        /// a lobby packet since its last snapshot.
        /// </summary>
        public static bool AllPlayersInLobby()
        {
            for (int i = 0; i < m_playerData.Count; ++i)
            {
                if ((m_playerData[i].playerID != null) && m_networkSession.AllGamers.Contains(m_playerData[i].playerID) && m_playerData[i].isLoaded)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Only the host enables host migration and joining a game in progress.
        /// </summary>
        public static void HookSessionEvents()
        {
            m_networkSession.GamerJoined += GamerJoinedEventHandler;
            m_networkSession.SessionEnded += SessionEndedEventHandler;
            m_networkSession.GamerLeft += GamerLeftEventHandler;
            m_networkSession.GameStarted += GameStartedEventHandler;
            m_networkSession.GameEnded += GameEndedEventHandler;
            if (IsHost)
            {
                m_networkSession.AllowHostMigration = true;
                m_networkSession.AllowJoinInProgress = true;
            }
        }
        /// <summary>
        /// Ignores a gamer who already has a slot; otherwise gives the gamer the first empty slot,
        /// and with none free the gamer stays unmapped. The host then sends a reliable packet in
        /// SendData's lobby layout so the newcomer learns the level code.
        /// </summary>
        public static void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            for (int i = 0; i < m_playerData.Count; ++i)
            {
                if (m_playerData[i].playerID == e.Gamer)
                {
                    return;
                }
            }

            for (int i = 0; i < m_playerData.Count; ++i)
            {
                if (m_playerData[i].playerID == null)
                {
                    m_playerData[i].Init();
                    m_playerData[i].playerID = e.Gamer;
                    m_playerData[i].avatarHandler = new AvatarHandler(e.Gamer);
                    break;
                }
            }
            if (m_networkSession.IsHost)
            {
                PacketWriter packet = m_packetWriter;
                packet.Write(m_networkSession.IsHost);
                bool gameStarted = false;
                packet.Write(gameStarted);
                if (m_networkSession.IsHost)
                {
                    packet.Write(m_levelCode);
                }
                foreach (LocalNetworkGamer gamer in m_networkSession.LocalGamers)
                {
                    if (gamer.IsHost)
                    {
                        gamer.SendData(packet, SendDataOptions.Reliable);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Empties the leaving gamer's slot so that GamerJoined can reuse it.
        /// </summary>
        public static void GamerLeftEventHandler(object sender, GamerLeftEventArgs e)
        {
            for (int i = 0; i < m_playerData.Count; ++i)
            {
                if (m_playerData[i].playerID == e.Gamer)
                {
                    m_playerData[i].Init();
                    m_playerData[i].playerID = null;
                    m_playerData[i].avatarHandler = null;
                }
            }
        }
        /// <summary>
        /// Only flags the end; disposal happens at the start of the next Update, outside this
        /// handler.
        /// </summary>
        public static void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            m_bEndSession = true;
        }
        /// <summary>
        /// Disposes the session and clears every slot, after which IsNetworked reads false.
        /// </summary>
        public static void Disconnect()
        {
            m_networkSession.Dispose();
            m_networkSession = null;
            for (int i = 0; i < m_playerData.Count; ++i)
            {
                m_playerData[i].Init();
            }
        }
        public static void GameStartedEventHandler(object sender, GameStartedEventArgs e)
        {
        }

        public static void GameEndedEventHandler(object sender, GameEndedEventArgs e)
        {
        }
        /// <summary>
        /// Ready flags are cleared before the game starts, so Ready and AllReady read false until
        /// gamers mark themselves again.
        /// </summary>
        public static void StartGame()
        {
            m_networkSession.ResetReady();
            m_networkSession.StartGame();
        }
        public static bool AllReady()
        {
            return m_networkSession.IsEveryoneReady;
        }
        /// <summary>
        /// Reports Lobby while m_bWaitingLobbyState is set, otherwise the real state; GetPureState
        /// always gives the real state.
        /// </summary>
        public static NetworkSessionState GetState()
        {
            if (m_bWaitingLobbyState)
            {
                return NetworkSessionState.Lobby;
            }
            return m_networkSession.SessionState;
        }
        public static NetworkSessionState GetPureState()
        {
            return m_networkSession.SessionState;
        }
        public static bool IsHost
        {
            get
            {
                return m_networkSession.IsHost;
            }
        }
    }
}
