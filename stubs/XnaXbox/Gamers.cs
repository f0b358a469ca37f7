// Stands in for XNA 4.0's gamer profiles in Microsoft.Xna.Framework.GamerServices: Gamer,
// SignedInGamer, FriendGamer, their collections, privileges and GamerServicesComponent.
// Nobody is signed in here unless a test signs a gamer in (SignedInGamer.SignIn).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A profile: signed in on this machine, in a network session, or a friend.
    /// </summary>
    public abstract class Gamer
    {
        internal static readonly List<SignedInGamer> SignedIn = new List<SignedInGamer>();
        static readonly SignedInGamerCollection s_signedInGamers = new SignedInGamerCollection(SignedIn);

        internal Gamer(string gamertag, AvatarDescription avatar)
        {
            Gamertag = gamertag;
            Avatar = avatar;
        }

        /// <summary>
        /// The profiles signed in on this machine. Empty unless a test signed one in.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return s_signedInGamers; }
        }

        public string Gamertag { get; private set; }

        /// <summary>
        /// This profile's avatar, read through AvatarDescription.GetFromGamer.
        /// </summary>
        internal AvatarDescription Avatar { get; private set; }
    }

    /// <summary>
    /// A profile signed in on one controller of this machine: signed in to LIVE, with every
    /// privilege, and no friends.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag, AvatarDescription.CreateRandom())
        {
            PlayerIndex = playerIndex;
        }

        /// <summary>
        /// For tests: signs a profile in on a controller, replacing whoever was signed in there.
        /// The profile gets a random avatar.
        /// </summary>
        internal static SignedInGamer SignIn(string gamertag, PlayerIndex playerIndex)
        {
            SignedIn.RemoveAll(g => g.PlayerIndex == playerIndex);
            SignedInGamer gamer = new SignedInGamer(gamertag, playerIndex);
            SignedIn.Add(gamer);
            return gamer;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive
        {
            get { return true; }
        }

        public GamerPrivileges Privileges
        {
            get { return new GamerPrivileges(); }
        }

        /// <summary>
        /// LIVE friends are not available here: always empty.
        /// </summary>
        public FriendCollection GetFriends()
        {
            return new FriendCollection();
        }
    }

    /// <summary>
    /// A friend of a signed-in profile. There are none here.
    /// </summary>
    public sealed class FriendGamer : Gamer
    {
        FriendGamer()
            : base(null, null)
        {
        }
    }

    /// <summary>
    /// A read-only list of gamers. It shows the list it was made over as that list changes.
    /// </summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }
    }

    public sealed class FriendCollection : GamerCollection<FriendGamer>
    {
        internal FriendCollection()
            : base(new List<FriendGamer>())
        {
        }
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        Everyone,
    }

    /// <summary>
    /// What a signed-in profile may do. Everything is allowed.
    /// </summary>
    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowPurchaseContent
        {
            get { return true; }
        }

        public bool AllowOnlineSessions
        {
            get { return true; }
        }

        public GamerPrivilegeSetting AllowCommunication
        {
            get { return GamerPrivilegeSetting.Everyone; }
        }
    }

    /// <summary>
    /// Starts the gamer services. Here it only remembers the game, whose GraphicsDevice the avatar
    /// renderer draws with.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            RunningGame = game;
        }

        /// <summary>
        /// The game that made the latest GamerServicesComponent.
        /// </summary>
        internal static Game RunningGame { get; private set; }
    }
}
