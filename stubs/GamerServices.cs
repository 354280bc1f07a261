// Stand-in for the console's sign-in and store services (XNA's GamerServices and Storage), which
// MonoGame does not have. It holds only what the game calls: local profiles signed in on the
// pads, their presence and privileges, and a trial that nothing here can buy.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode { TutorialMode, Level, WatchingCredits }

    /// <summary>
    /// What a profile shows online. The stand-in keeps what is set.
    /// </summary>
    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// A local profile may buy, so the buy menu reaches the marketplace.
        /// </summary>
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class SignedInGamer
    {
        public readonly PlayerIndex PlayerIndex;
        public readonly GamerPresence Presence = new GamerPresence();
        public readonly GamerPrivileges Privileges = new GamerPrivileges();

        internal SignedInGamer(PlayerIndex index) { PlayerIndex = index; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        internal readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        /// <summary>
        /// The profile signed in on that pad, or null when none is.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers.Find(g => g.PlayerIndex == index); }
        }

        public IEnumerator<SignedInGamer> GetEnumerator() { return gamers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    public static class Guide
    {
        /// <summary>
        /// There is no store behind the stand-in, so the game stays a trial. Only a test's own
        /// call may set this.
        /// </summary>
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>
        /// No sign-in service: one local profile is signed in on the first pad that has none.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
            {
                if (Gamer.SignedInGamers[p] == null)
                {
                    Gamer.SignedInGamers.gamers.Add(new SignedInGamer(p));
                    return;
                }
            }
        }

        /// <summary>
        /// No store: nothing is bought, so the game stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player) { }
    }
}

namespace Microsoft.Xna.Framework.Storage { }
