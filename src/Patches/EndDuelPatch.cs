/*
 * Grants extra renown and loot when the player survives a hideout boss duel, through three Harmony
 * postfixes that share static state. The InitializeMission postfix records the number of active
 * defenders in troopCount. The StartBossFightDuelMode postfix raises duelMode and lowers applied.
 * The ShowBattleResults postfix reads all three to decide whether to pay out. Without a duel start
 * the results screen gives nothing, and the troop count used for scaling is whatever the last
 * initialized hideout mission recorded.
 */
using HarmonyLib;
using System.Collections;
using System;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using SandBox.Source.Missions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using System.Reflection;

namespace DuelRenown.Patches
{
    //Patch StartBossFightDuelMode with postfix to mark that the hideout boss duel has started, so the bonus rewards can be applied once
    [HarmonyPatch(typeof(HideoutMissionController), "StartBossFightDuelMode")]
    public class BossFightDuelPatch
    {
        /// <summary>
        /// Both flags are static and shared across missions; they are reset only by the duel start
        /// and by the results screen.
        /// </summary>
        public static bool duelMode = false;
        public static bool applied = false;
        /// <summary>
        /// Runs after the game's own method has switched the hideout mission into the boss duel;
        /// lowering applied here lets each new duel pay out once.
        /// </summary>
        private static void Postfix()
        {
            duelMode = true;
            applied = false;
        }
    }

    //Patch MissionLogic.ShowBattleResults() to apply bonus rewards when the duel mission ends and the player is still standing
    [HarmonyPatch(typeof(MissionLogic), "ShowBattleResults")]
    public class MissionLogicPatch
    {
        private static void Postfix()
        {
            // Pays out only if a duel was started, the player's agent still exists and is active,
            // and this duel has not been rewarded yet.
            if (BossFightDuelPatch.duelMode && Agent.Main != null && Agent.Main.IsActive() && !BossFightDuelPatch.applied)
            {
                // This is the defender count read when the hideout mission initialized, not the
                // number left alive at the end.
                int InitialTroops = InitializeMissionPatch.troopCount;
                // Renown
                if (Settings.Instance.RenownEnabled)
                {
                    float baseRenown = Settings.Instance.RenownAmount;
                    float trMult = Settings.Instance.RenownCalcMult;
                    // Flat renown plus a per-defender share; with the defaults 2.0 and 0.5 and ten
                    // defenders this gives 2 + 0.5 × 10 = 7.
                    float TotalRenown = baseRenown + (trMult * InitialTroops);
                    GainRenownAction.Apply(Hero.MainHero, TotalRenown, false);
                    InformationManager.DisplayMessage(new InformationMessage("Your valor is noted, and word spreads."));
                }
                // Loot
                if (Settings.Instance.LootEnabled)
                {
                    // Both configured value settings are multiplied by this factor and floored to
                    // whole numbers before the cap is built.
                    double valueCapScale = 3.1;
                    int minTroops = Settings.Instance.TroopMinNum;
                    int troopValMult = Convert.ToInt32(Math.Floor(Settings.Instance.TroopCalcMult * valueCapScale));
                    int lootValMin = Convert.ToInt32(Math.Floor(Settings.Instance.LootMinValue * valueCapScale));
                    int troopToVal = Math.Max(InitialTroops - minTroops, 0);
                    // The cap grows only for defenders beyond the cutoff. With the defaults (4000,
                    // 1000, cutoff 3) and 5 defenders this gives 12400 + 3100 × 2 = 18600; with 3
                    // or fewer defenders it stays at 12400.
                    int maxVal = lootValMin + troopValMult * troopToVal;
                    if (!Settings.Instance.DMVEnabled)
                    {
                        // GetExtraPrize reads a cap of zero as no value limit.
                        maxVal = 0;
                    }
                    GetExtraPrize(maxVal);
                    InformationManager.DisplayMessage(new InformationMessage("The surviving bandits reveal their most valuable treasure."));
                }
                BossFightDuelPatch.applied = true;
            }
            // Clearing duelMode on any results screen, won or lost, means later battle result
            // screens in other missions give nothing.
            BossFightDuelPatch.duelMode = false;
        }

        /// <summary>
        /// Draws random item IDs from a fixed list until DropsNum items within maxVal have been
        /// accepted, adding each one to the player's loot share of the current map event. Each draw
        /// is independent, so the same item can be given more than once.
        /// </summary>
        public static void GetExtraPrize(int maxVal)
        {
            bool keepDrawing = true;
            int howMuchToDrop = Settings.Instance.DropsNum;
            int counter = 0;
            int roundCheck = 1;
            while (keepDrawing)
            {
                ItemObject item = Game.Current.ObjectManager.GetObject<ItemObject>((new[] { "aserai_2haxe_2_t4", "aserai_2haxe_3_t5", "aserai_archer_armor", "aserai_noble_sword_2_t5", "aserai_robe_c_chain", "aserai_sword_7_t5", "banded_leather_over_mail", "battania_2hsword_3_t3", "battania_horse_harness_scaled", "battania_noble_armor", "battania_noble_sword_1_t5", "battania_warlord_boots", "battania_warlord_bracers", "battania_warlord_pauldrons", "battania_woodland_chainmail", "chain_barding", "crossbow_d", "crossbow_f", "crossbow_g", "decorated_imperial_boots", "decorated_imperial_gauntlets", "decorated_nordic_hauberk", "desert_scale_shoulders", "eastern_lamellar_armor", "empire_horseman_armor", "empire_noble_sword_1_t5", "empire_noble_sword_2_t5", "empire_sword_6_t5", "full_helm_over_arming_coif", "generic_javelin_1_t3", "half_mail_and_plate_barding", "half_scale_barding", "halfchain_barding", "hooked_axe_t4", "imperial_lamellar_shoulders", "imperial_lamellar_shoulders", "imperial_mail_vest", "ironlame_feathered_spangenhelm_over_leather", "ironlame_nasalhelm_over_imperial_mail", "khuzait_noble_sword_2_t5", "kilt_over_plated_leather", "lamellar_plate_boots", "lordly_mail_mitten", "mail_and_plate_barding", "mail_mitten", "mail_shirt", "noble_bow", "noble_horse", "noble_long_bow", "nordic_hauberk", "nordic_sloven_over_mail", "northern_2hsword_t4", "northern_javelin_2_t3", "northern_javelin_3_t4", "northern_plated_boots", "northern_plated_gloves", "oval_shield", "pauldron_cape_a", "peasant_maul_t1", "piercing_arrows", "plumed_helmet", "plumed_lamellar_helmet", "ranger_mail", "red_coat_over_mail", "reinforced_mail_mitten", "spiked_helmet", "steel_round_shield", "steppe_war_bow", "stronger_eastern_wicker_shield", "studded_steppe_barding", "sturgia_2haxe_1_t4", "sturgia_2haxe_2_t5", "sturgia_polearm_1_t5", "sturgia_sword_5_t5", "sturgian_helmet_b_open", "sturgian_helmet_open", "vlandia_2haxe_1_t4", "vlandia_chainmail", "vlandia_noble_sword_1_t5", "vlandia_noble_sword_2_t5", "vlandia_sword_3_t4", "western_2hsword_t3", "western_2hsword_t4", "western_javelin_2_t3", "white_coat_over_mail", "woodland_longbow"}).GetRandomElement());
                // Accepts any item when maxVal is zero; otherwise it accepts only items whose
                // Value is at or below the cap.
                if (item.Value <= maxVal | maxVal == 0)
                {
                    counter++;
                    // When there is no player map event the null-conditional skips the add, but
                    // the item still counts toward DropsNum, so the loop ends without giving
                    // anything.
                    MapEvent.PlayerMapEvent?.ItemRosterForPlayerLootShare(PartyBase.MainParty).AddToCounts(item, 1, true);
                    if (counter >= howMuchToDrop)
                    {
                        keepDrawing = false;
                    }
                }
                // While a cap is in force, the cap rises by 1000 after roughly every hundred
                // draws, accepted or not, so a cap below every listed item's value still lets the
                // loop finish.
                if (maxVal > 0) {
                    if (roundCheck > 100)
                    {
                        maxVal += 1000;
                        roundCheck = 0;
                    }
                }
                roundCheck++;
            }
        }
    }

    //Patch HideoutMissionController.InitializeMission() to read troop count
    [HarmonyPatch(typeof(HideoutMissionController), "InitializeMission")]
    public class InitializeMissionPatch
    {
        /// <summary>
        /// Shared with MissionLogicPatch, which scales both the renown bonus and the loot cap by
        /// this count.
        /// </summary>
        public static int troopCount;

        private static void Postfix(HideoutMissionController __instance)
        {
            // Reflection reaches the controller's non-public _missionSides list, which is indexed
            // by the numeric value of BattleSideEnum.Defender to get the defending side.
            var missionSides = (IList)typeof(HideoutMissionController).GetField("_missionSides", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(__instance);
            var side = missionSides[(int)BattleSideEnum.Defender];
            // NumberOfActiveTroops is read from the non-public nested MissionSide type; the result
            // overwrites troopCount each time a hideout mission initializes.
            troopCount = (int)typeof(HideoutMissionController).GetNestedType("MissionSide", BindingFlags.NonPublic).GetProperty("NumberOfActiveTroops", BindingFlags.Instance | BindingFlags.Public).GetValue(side);
        }
    }
}
