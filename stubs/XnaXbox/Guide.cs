// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Guide (the Xbox Guide overlay:
// trial mode, marketplace, sign-in and messages). There is no Guide here: it is never visible,
// nothing can be bought, and messages are written to standard output instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The Xbox Guide. It never opens here.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// True: the game is unpaid. Only a test may change it (the setter is internal); no purchase
        /// can change it, because ShowMarketplace completes none.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// Always false: the Guide never covers the game.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Would open the marketplace offer for this game. Nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Would ask the player to sign in. Nobody gets signed in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>
        /// Sends nothing: writes the message and its recipients to standard output. A null list
        /// means the player would have picked the recipients in the Guide.
        /// </summary>
        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            string to = recipients == null ? "(chosen by the player)" : string.Join(", ", recipients.Select(g => g.Gamertag));
            Console.WriteLine("Message from " + player + " to " + to + ": " + text);
        }
    }
}
