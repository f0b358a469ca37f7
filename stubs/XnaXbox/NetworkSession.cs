// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net sessions: NetworkSession, finding and
// joining sessions, their enums and event arguments. Sessions are held inside this process: each
// NetworkSession object is one machine's view of a shared session, so two views of one session
// (say, a test's second gamer) talk to each other in memory. Creating, finding or joining needs a
// signed-in gamer. Invites never arrive here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        SystemLink,
        PlayerMatch,
    }

    public enum NetworkSessionState
    {
        Creating,
        Lobby,
        Playing,
    }

    public enum NetworkSessionEndReason
    {
        HostEndedSession,
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
    }

    /// <summary>
    /// Search and matchmaking properties. None are used here.
    /// </summary>
    public class NetworkSessionProperties
    {
    }

    /// <summary>
    /// One session, shared by the NetworkSession objects of all its machines.
    /// </summary>
    internal sealed class SharedSession
    {
        public NetworkSessionType Type;
        public int MaxGamers;
        public int PrivateGamerSlots;
        public NetworkSessionState State = NetworkSessionState.Lobby;
        public bool AllowHostMigration;
        public bool AllowJoinInProgress;
        public LocalNetworkGamer Host;
        public readonly List<LocalNetworkGamer> Gamers = new List<LocalNetworkGamer>();
        public readonly List<NetworkSession> Members = new List<NetworkSession>();
    }

    /// <summary>
    /// This machine's view of a session. Changes made anywhere in the session reach this view's
    /// AllGamers and events when its Update runs; packets arrive at once.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        static readonly List<SharedSession> s_sessions = new List<SharedSession>();

        readonly SharedSession m_shared;
        readonly List<LocalNetworkGamer> m_localGamers = new List<LocalNetworkGamer>();
        readonly List<NetworkGamer> m_allGamers = new List<NetworkGamer>();
        readonly Queue<Action> m_events = new Queue<Action>();

        /// <summary>
        /// Joins the gamers to the session. GamerJoined is queued on every view for them, and on
        /// this view also for the gamers already there.
        /// </summary>
        NetworkSession(SharedSession shared, List<SignedInGamer> localGamers)
        {
            if (shared.Gamers.Count + localGamers.Count > shared.MaxGamers)
            {
                throw new InvalidOperationException("The session is full.");
            }
            m_shared = shared;
            foreach (SignedInGamer gamer in localGamers)
            {
                m_localGamers.Add(new LocalNetworkGamer(shared, gamer));
            }
            LocalGamers = new GamerCollection<LocalNetworkGamer>(m_localGamers);
            AllGamers = new GamerCollection<NetworkGamer>(m_allGamers);

            m_allGamers.AddRange(shared.Gamers);
            m_allGamers.AddRange(m_localGamers);
            foreach (NetworkGamer gamer in shared.Gamers)
            {
                QueueJoined(gamer);
            }
            shared.Gamers.AddRange(m_localGamers);
            shared.Members.Add(this);
            foreach (NetworkSession member in shared.Members)
            {
                foreach (NetworkGamer gamer in m_localGamers)
                {
                    member.QueueJoined(gamer);
                }
            }
        }

        /// <summary>
        /// Creates a session hosted by the first of the given gamers.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            List<SignedInGamer> gamers = RequireSignedIn(localGamers);
            SharedSession shared = new SharedSession { Type = sessionType, MaxGamers = maxGamers, PrivateGamerSlots = privateGamerSlots };
            NetworkSession session = new NetworkSession(shared, gamers);
            shared.Host = session.m_localGamers[0];
            s_sessions.Add(shared);
            return session;
        }

        /// <summary>
        /// Creates a session for the first maxLocalGamers signed-in gamers.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            return Create(sessionType, Gamer.SignedInGamers.Take(maxLocalGamers), maxGamers, 0, null);
        }

        /// <summary>
        /// The sessions of this type that have an open public slot and are in the lobby or allow
        /// joining in progress. Joining one of them joins the gamers given here.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<SignedInGamer> gamers = RequireSignedIn(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (SharedSession shared in s_sessions)
            {
                AvailableNetworkSession available = new AvailableNetworkSession(shared, gamers);
                if (shared.Type == sessionType && available.OpenPublicGamerSlots > 0 &&
                    (shared.State == NetworkSessionState.Lobby || shared.AllowJoinInProgress))
                {
                    found.Add(available);
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>
        /// Finds sessions for the first maxLocalGamers signed-in gamers.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            return Find(sessionType, Gamer.SignedInGamers.Take(maxLocalGamers), searchProperties);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            return new NetworkSession(availableSession.Shared, availableSession.LocalGamers);
        }

        /// <summary>
        /// Always fails: no invite can be accepted here.
        /// </summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            throw new InvalidOperationException("No invite has been accepted.");
        }

        /// <summary>
        /// Never raised: invites never arrive here.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted
        {
            add { }
            remove { }
        }

        static List<SignedInGamer> RequireSignedIn(IEnumerable<SignedInGamer> gamers)
        {
            List<SignedInGamer> list = gamers.ToList();
            if (list.Count == 0 || list.Contains(null))
            {
                throw new InvalidOperationException("A network session needs a signed-in gamer.");
            }
            return list;
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        /// <summary>
        /// The gamers this view knows of: its own at once, others once Update has raised their
        /// GamerJoined.
        /// </summary>
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        public bool IsHost
        {
            get { return m_localGamers.Contains(m_shared.Host); }
        }

        public NetworkSessionState SessionState
        {
            get { return m_shared.State; }
        }

        public bool IsEveryoneReady
        {
            get { return m_shared.Gamers.TrueForAll(g => g.IsReady); }
        }

        /// <summary>
        /// Whether another gamer becomes host when the host leaves. Otherwise the session ends.
        /// </summary>
        public bool AllowHostMigration
        {
            get { return m_shared.AllowHostMigration; }
            set { m_shared.AllowHostMigration = value; }
        }

        /// <summary>
        /// Whether Find lists the session while it is playing.
        /// </summary>
        public bool AllowJoinInProgress
        {
            get { return m_shared.AllowJoinInProgress; }
            set { m_shared.AllowJoinInProgress = value; }
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;

        /// <summary>
        /// Raises the events queued for this view, oldest first.
        /// </summary>
        public void Update()
        {
            while (m_events.Count > 0)
            {
                m_events.Dequeue()();
            }
        }

        /// <summary>
        /// Moves the session to Playing and queues GameStarted on every view.
        /// </summary>
        public void StartGame()
        {
            m_shared.State = NetworkSessionState.Playing;
            foreach (NetworkSession member in m_shared.Members)
            {
                member.m_events.Enqueue(() => member.GameStarted?.Invoke(member, new GameStartedEventArgs()));
            }
        }

        /// <summary>
        /// Moves the session back to the Lobby and queues GameEnded on every view.
        /// </summary>
        public void EndGame()
        {
            m_shared.State = NetworkSessionState.Lobby;
            foreach (NetworkSession member in m_shared.Members)
            {
                member.m_events.Enqueue(() => member.GameEnded?.Invoke(member, new GameEndedEventArgs()));
            }
        }

        public void ResetReady()
        {
            foreach (NetworkGamer gamer in m_shared.Gamers)
            {
                gamer.IsReady = false;
            }
        }

        /// <summary>
        /// Leaves the session. The others get GamerLeft for this view's gamers. If the host leaves,
        /// the first remaining gamer becomes host when migration is allowed; otherwise the session
        /// ends for everyone (SessionEnded) and Find no longer lists it.
        /// </summary>
        public void Dispose()
        {
            if (!m_shared.Members.Remove(this))
            {
                return;
            }
            foreach (LocalNetworkGamer gamer in m_localGamers)
            {
                m_shared.Gamers.Remove(gamer);
            }
            bool hostLeft = m_localGamers.Contains(m_shared.Host);
            bool ended = m_shared.Gamers.Count == 0 || (hostLeft && !m_shared.AllowHostMigration);
            if (ended)
            {
                s_sessions.Remove(m_shared);
            }
            else if (hostLeft)
            {
                m_shared.Host = m_shared.Gamers[0];
            }

            foreach (NetworkSession member in m_shared.Members)
            {
                foreach (NetworkGamer gamer in m_localGamers)
                {
                    member.QueueLeft(gamer);
                }
                if (ended)
                {
                    member.m_events.Enqueue(() => member.SessionEnded?.Invoke(member, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession)));
                }
            }
        }

        void QueueJoined(NetworkGamer gamer)
        {
            m_events.Enqueue(() =>
            {
                if (!m_allGamers.Contains(gamer))
                {
                    m_allGamers.Add(gamer);
                }
                GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer));
            });
        }

        void QueueLeft(NetworkGamer gamer)
        {
            m_events.Enqueue(() =>
            {
                m_allGamers.Remove(gamer);
                GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer));
            });
        }
    }

    /// <summary>
    /// A session found by Find.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(SharedSession shared, List<SignedInGamer> localGamers)
        {
            Shared = shared;
            LocalGamers = localGamers;
            QualityOfService = new QualityOfService();
        }

        internal SharedSession Shared { get; private set; }

        /// <summary>
        /// The gamers that Join will join: those given to Find.
        /// </summary>
        internal List<SignedInGamer> LocalGamers { get; private set; }

        public string HostGamertag
        {
            get { return Shared.Host.Gamertag; }
        }

        public int CurrentGamerCount
        {
            get { return Shared.Gamers.Count; }
        }

        /// <summary>
        /// Slots neither taken nor kept for invited gamers.
        /// </summary>
        public int OpenPublicGamerSlots
        {
            get { return Math.Max(0, Shared.MaxGamers - Shared.PrivateGamerSlots - Shared.Gamers.Count); }
        }

        public QualityOfService QualityOfService { get; private set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The connection to a found session: always available, with no delay, since it is in this
    /// process.
    /// </summary>
    public sealed class QualityOfService
    {
        internal QualityOfService()
        {
        }

        public bool IsAvailable
        {
            get { return true; }
        }

        public TimeSpan AverageRoundtripTime
        {
            get { return TimeSpan.Zero; }
        }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs
    {
        internal GameStartedEventArgs()
        {
        }
    }

    public class GameEndedEventArgs : EventArgs
    {
        internal GameEndedEventArgs()
        {
        }
    }
}
