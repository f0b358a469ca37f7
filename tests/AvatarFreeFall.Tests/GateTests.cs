/*
 * Drives a trial machine with no signed-in gamer through the menus using GameDriver's keys. Each
 * step is checked by the screen left on top: purchase and challenging a friend end on the error
 * screen, and the trial's LIVE item shows the upsell.
 */
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;
using static AvatarFreeFall.Tests.GameDriver;

namespace AvatarFreeFall.Tests
{
    /// <summary>
    /// Purchase, LIVE play and challenges on this unpaid, signed-out machine.
    /// </summary>
    public class GateTests
    {
        [Fact]
        public void PurchaseWithoutAnAccountShowsTheErrorScreen()
        {
            ToMainMenu();
            Choose(2);
            Top<GenericErrScreen>();
            Press(Keys.A);
            Top<MenuScreen>();

            // The menu keeps Purchase selected, so Choose(0) opens it again. After X the error
            // screen is still on top.
            Choose(0);
            Press(Keys.X);
            Top<GenericErrScreen>();
        }

        [Fact]
        public void TheTrialGetsTheLiveUpsellAndGoBackReturnsToTheMenu()
        {
            ToMainMenu();
            Choose(1);
            Top<FakeLIVEUpsell>();
            Frame(true);

            Choose(1);

            Top<MenuScreen>();
        }

        [Fact]
        public void ChallengingAFriendWithoutAnAccountShowsTheErrorScreen()
        {
            ToMainMenu();
            Choose(3);
            Press(Keys.X);
            Top<ChallengeFriendsScreen>();
            Press(Keys.A);
            Top<GenericErrScreen>();
            Press(Keys.A);
            Top<ScoreScreen>();
        }
    }
}
