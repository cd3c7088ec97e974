/*
 * Runs the sign-in component against a local GameServer holding two accounts, driving it with key
 * and button presses and stepping frames until the server's replies have been handled. phpLogin
 * keeps its state in static fields, so the constructor clears them and points its URLs at the
 * server before creating the component. Each test then checks the static login state, the form
 * text and the accounts the server recorded.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// The accounts are given as they stand, in the form "login:password:number".
        /// </summary>
        private readonly GameServer _server = new GameServer("racer:secret1:5200", "rival:secret2:9000");
        private readonly phpLogin _login;

        public LoginTests()
        {
            GameScene.NewGame();
            // Static fields outlive the previous test's instance, so they are cleared here.
            phpLogin.logged = phpLogin.isGuest = phpLogin.lockForms = false;
            phpLogin.loggedWithIP = phpLogin.formLogin = phpLogin.formPassword = Game.login = string.Empty;
            Game.curRank = Game.chosenCarNum = 0;
            phpLogin.phpPath = _server.Url;
            phpLogin.URL_getRank = _server.Url + "getRank.php";
            phpLogin.URL_playerSetCountryCode = _server.Url + "playerSetCountryCode.php";
            // The component is created only after the statics are set, so its first frames see the
            // server URLs; 0.04 s lets those frames run.
            _login = GameScene.Create<phpLogin>("Photon", Vector3.zero);
            GameScene.Run(0.04f);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>Runs frames, in real time for the server's answers, until the condition holds.</summary>
        private static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // The loop gives up after 5 s of real time even if the condition never holds, so a
            // failing test ends in its asserts instead of hanging.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Host.Frame(0.02f);
                System.Threading.Thread.Sleep(2);
            }
            GameScene.Run(1.1f);
        }

        private void Type(string login, string password)
        {
            phpLogin.formLogin = login;
            phpLogin.formPassword = password;
        }

        [Fact]
        public void SigningInToAnAccountWithXPSetsItsRankLevelAndBucks()
        {
            Type("racer", "secret1");
            PlayerPrefs.SetString("CountryCode", "DE");
            // Return submits the form without a button press.
            Host.PressKey(KeyCode.Return);

            // The wait covers the login, the rank and the stored country code, which arrive
            // separately.
            Until(() => phpLogin.logged && Game.curRank != 0 && _server.Accounts["racer"].CountryCode != null);

            Assert.Equal("racer", Game.login);
            Assert.Equal(2, Game.curRank);
            Assert.Equal(5, phpLogin.curLevel);
            Assert.Equal(100 + 15 * Game.bucksPerLevel, phpLogin.totalMotorBucks);
            Assert.Equal("DE", _server.Accounts["racer"].CountryCode);
        }

        [Fact]
        public void AWrongPasswordShowsItsMessage()
        {
            Type("racer", "wrong1");
            Host.Press("Sign In");

            Until(() => _login.formText.StartsWith("PROBLEM"));

            Assert.Equal("PROBLEM!\nYour Login or Password is wrong!", _login.formText);
            Assert.False(phpLogin.logged);
        }

        [Fact]
        public void ANewAccountIsCreatedOnceAndSignedIn()
        {
            Host.Press("New Account");
            GameScene.Run(0.02f);
            Type("rival", "secret3");
            Host.Press("Create Account");
            Until(() => _login.formText.StartsWith("PROBLEM"));
            Assert.Equal("PROBLEM!\nThat Login ID already exists!\n(Please choose another)", _login.formText);

            GameScene.Run(8);
            Type("newbie", "secret3");
            Host.Press("Create Account");
            Until(() => phpLogin.logged);

            // The server stored the new account with the typed password.
            Assert.Equal("secret3", _server.Accounts["newbie"].Password);
            Assert.Equal("\nWelcome To " + Game.title + "!", _login.formText);
        }

        [Fact]
        public void AShortPasswordIsRefusedBeforeAnyRequest()
        {
            Host.Press("New Account");
            GameScene.Run(0.02f);
            Type("shorty", "abcd");
            Host.Press("Create Account");

            // A single frame is enough because the length check comes before any request, as the
            // server having no such account shows.
            GameScene.Run(0.02f);

            Assert.Equal("PROBLEM!\nPassword must be at least 5 characters!", _login.formText);
            Assert.False(_server.Accounts.ContainsKey("shorty"));
        }

        [Fact]
        public void PlayingAsGuestSignsInWithTheCallersIP()
        {
            PlayerPrefs.SetString("CountryCode", "FR");
            Host.Press("Play as Guest");

            Until(() => phpLogin.logged && Game.curRank != 0 && _server.Accounts.TryGetValue("127.0.0.1", out var guest) && guest.CountryCode != null);

            Assert.Equal("127.0.0.1", Game.login);
            Assert.Equal(3, Game.curRank);
            Assert.Equal("FR", _server.Accounts["127.0.0.1"].CountryCode);
        }

        [Fact]
        public void UpgradesRoundTripAndCostAboveTheirBaseAndOverspendingResetsThem()
        {
            phpLogin.formLogin = "racer";
            Game.chosenCarNum = 2;
            // Upgrade levels are stored under "<login>.<car>.<slot>"; slots 1 and 3 set here give
            // the text "2.0.1.0.".
            PlayerPrefs.SetInt("racer.2.1", 2);
            PlayerPrefs.SetInt("racer.2.3", 1);
            phpLogin.honorPoints = 5200;

            Assert.Equal("2.0.1.0.", phpLogin.getUpgradesTxt());
            Assert.Equal(new[] { 2, 0, 1, 0 }, phpLogin.getUpgradesList("2.0.1.0."));
            Assert.Equal(Game.costForUpgrade(2) + Game.costForUpgrade(3) + Game.costForUpgrade(2), phpLogin.getTotalBucksSpent());

            // With no honor points the upgrades cost more than the player has, and getUpgradesTxt
            // reports them all as zero.
            phpLogin.honorPoints = 0;
            Assert.Equal("0.0.0.0.", phpLogin.getUpgradesTxt());
        }
    }
}
