/*
 * Loads the DuelRenown module as the game would, with a chosen saved settings file or none, then
 * plays hideout boss duels and checks the hero's renown and the player's loot share. Load resets
 * the Harmony patches, the patch flags and the game statics, and must run before Duel. Duel calls
 * InitializeMission, StartBossFightDuelMode and ShowBattleResults in that order, and the main
 * agent's active flag stands for the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DuelRenown;
using DuelRenown.Patches;
using HarmonyLib;
using SandBox.Source.Missions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

// Harmony patches and the game's statics are global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DuelRenown.Tests
{
    /// <summary>
    /// Each test does the game's part: it loads the module as a new game would, then plays a hideout duel.
    /// </summary>
    public class DuelRenownTests
    {
        /// <summary>
        /// This is the roster of the current PlayerMapEvent, so replacing that event empties it.
        /// </summary>
        private static ItemRoster Loot => MapEvent.PlayerMapEvent.ItemRosterForPlayerLootShare(PartyBase.MainParty);

        /// <summary>
        /// Writes the saved settings file, or removes it when settingsXml is null, and loads the module.
        /// </summary>
        private static void Load(string settingsXml)
        {
            // This is the path FileDatabase.Get reads for this id once it has been initialised
            // with ModFolder.
            var file = Path.Combine(AppContext.BaseDirectory, "Modules", DuelRenownSubModule.ModFolder, Settings.InstanceID + ".xml");
            // File.Delete does not throw when the file is absent, so a missing file after a null
            // argument is fine.
            File.Delete(file);
            if (settingsXml != null)
            {
                File.WriteAllText(file, settingsXml);
            }
            // All patches under this id are removed and both BossFightDuelPatch flags are cleared,
            // so the module load that follows starts as a fresh game would rather than stacking on
            // an earlier test.
            new Harmony("mods.example.duelrenown").UnpatchAll("mods.example.duelrenown");
            BossFightDuelPatch.duelMode = false;
            BossFightDuelPatch.applied = false;
            // OnSubModuleLoad is protected internal in another assembly, so it can only be reached
            // through reflection.
            typeof(MBSubModuleBase).GetMethod("OnSubModuleLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new DuelRenownSubModule(), null);

            // These statics are set after the load so that each test starts with renown 0 and an
            // empty loot share.
            Game.Current = new Game();
            Hero.MainHero = new Hero();
            PartyBase.MainParty = new PartyBase();
            MapEvent.PlayerMapEvent = new MapEvent();
            Agent.Main = new Agent();
        }

        private static HideoutMissionController Duel(int defenders, bool won = true)
        {
            var mission = new HideoutMissionController(defenders);
            mission.InitializeMission();
            mission.StartBossFightDuelMode();
            // The stub's Agent.IsActive returns this flag, so false stands for a lost duel.
            Agent.Main.Active = won;
            mission.ShowBattleResults();
            return mission;
        }

        [Fact]
        public void ModuleLoad_ReadsSavedSettingsElseDefaults_AndAppliesThePatches()
        {
            Load("<Settings><RenownAmount>10</RenownAmount><DropsNum>3</DropsNum></Settings>");
            Assert.Equal(10f, Settings.Instance.RenownAmount);
            Assert.Equal(3, Settings.Instance.DropsNum);
            Assert.Equal(0.5f, Settings.Instance.RenownCalcMult);
            // The names are sorted so that the comparison does not depend on the order in which
            // Harmony lists them.
            Assert.Equal(new[] { "InitializeMission", "ShowBattleResults", "StartBossFightDuelMode" }, Harmony.GetAllPatchedMethods().Select(method => method.Name).OrderBy(name => name));

            // With null the file is removed, and the unclosed XML fails to deserialize, so
            // FileDatabase returns null and the defaults (2 renown, 1 drop) apply.
            foreach (var missingOrBroken in new[] { null, "<Settings><RenownAmount>ten" })
            {
                Load(missingOrBroken);
                Assert.Equal(2f, Settings.Instance.RenownAmount);
                Assert.Equal(1, Settings.Instance.DropsNum);
            }
        }

        [Fact]
        public void WonDuel_GivesBaseRenownPlusRenownPerDefender()
        {
            Load("<Settings><RenownAmount>3</RenownAmount><RenownCalcMult>0.25</RenownCalcMult></Settings>");
            Duel(12);
            // This works out to 3 + 0.25 * 12 = 6.
            Assert.Equal(3f + 0.25f * 12, Hero.MainHero.Renown);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WonDuel_DropsBonusItems_UnderTheValueCapWhileItIsOn(bool dmvEnabled)
        {
            Load(null);
            // Draws every listed item, so that each exists, then prices half of them at the cap and half
            // just over it; with defaults and 12 defenders the cap is (4000 + 1000 * (12 - 3)) * 3.1.
            Settings.Instance.DropsNum = 2000;
            // This draw goes into the player's loot share, which the next line reads.
            MissionLogicPatch.GetExtraPrize(0);
            var items = Loot.Keys.ToList();
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Value = 40300 + i % 2;
            }
            // A new event empties the loot share, but Game.Current's object manager keeps the
            // priced items, so the duel draws those same objects.
            MapEvent.PlayerMapEvent = new MapEvent();
            Settings.Instance.DropsNum = 30;
            Settings.Instance.DMVEnabled = dmvEnabled;

            Duel(12);
            // One drop counts one item, so 30 drops sum to 30 whatever the items are.
            Assert.Equal(30, Loot.Values.Sum());
            Assert.Equal(dmvEnabled, Loot.Keys.All(item => item.Value <= 40300));
        }

        [Fact]
        public void SwitchedOffReward_IsSkipped()
        {
            Load("<Settings><RenownEnabled>false</RenownEnabled></Settings>");
            Duel(12);
            Assert.Equal(0f, Hero.MainHero.Renown);
            // Loot is still paid with renown off: the default single drop gives one entry.
            Assert.Single(Loot);

            Load("<Settings><LootEnabled>false</LootEnabled></Settings>");
            Duel(12);
            // The default renown is 2 + 0.5 * 12 = 8.
            Assert.Equal(8f, Hero.MainHero.Renown);
            Assert.Empty(Loot);
        }

        [Fact]
        public void NothingIsPaid_ForALostDuel_WithoutADuel_OrTwiceForOneDuel()
        {
            Load(null);
            var mission = Duel(12, won: false);
            // A later battle, won, is no duel.
            Agent.Main.Active = true;
            // A plain MissionLogic ShowBattleResults pays nothing even after a won result.
            new MissionLogic().ShowBattleResults();
            mission.StartBossFightDuelMode();
            // With no main agent, the results step pays nothing.
            Agent.Main = null;
            mission.ShowBattleResults();
            Assert.Equal(0f, Hero.MainHero.Renown);
            Assert.Empty(Loot);

            Load(null);
            mission = new HideoutMissionController(12);
            mission.InitializeMission();
            // Without StartBossFightDuelMode there is no duel, so nothing is paid.
            mission.ShowBattleResults();
            Assert.Equal(0f, Hero.MainHero.Renown);

            Load(null);
            // A second ShowBattleResults on the same mission leaves the renown at 8 and the loot
            // at one entry.
            Duel(12).ShowBattleResults();
            Assert.Equal(8f, Hero.MainHero.Renown);
            Assert.Single(Loot);
        }
    }
}
