/*
 * Registers the mod's settings with ModLib and applies the Harmony patches in this assembly when
 * the game loads the module. OnSubModuleLoad first points ModLib's file database at the mod
 * folder. It then loads the saved Settings by InstanceID, or falls back to a new instance that
 * carries the property defaults. Finally it registers that instance so Settings.Instance can look
 * it up.
 */
using HarmonyLib;
using ModLib;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using System.Xml.Serialization;
using DuelRenown.Patches;
using ModLib.Attributes;
using TaleWorlds.Localization;
using SandBox;

namespace DuelRenown
{
    /// <summary>
    /// Main file. MBSubModuleBase is the base piece of any Submodule.
    /// </summary>

    public class DuelRenownSubModule : MBSubModuleBase
    {
        /// <summary>
        /// Folder name / Mod ID; should match what is in SubModule.xml.
        /// </summary>
        public static readonly string ModFolder = "DuelRenown";

        /// <summary>
        /// IMPORTANT for Mod Configs.
        /// OnSubModuleLoad is called when the game has loaded up the DLLs.
        /// The settings are loaded and registered here, and the Harmony patches are applied.
        /// </summary>
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // Comes before the Get call so that the lookup reads from this mod's folder.
            FileDatabase.Initialise(ModFolder);
            var settings = FileDatabase.Get<Settings>(Settings.InstanceID);
            if (settings == null)
            {
                // When no saved settings exist, the new instance carries the defaults from the
                // property initializers below.
                settings = new Settings();
            }
            SettingsDatabase.RegisterSettings(settings);

            // PatchAll scans this assembly for classes marked HarmonyPatch, which applies the
            // three postfixes. The settings are registered before this point, so they are in place
            // before any patched method can read Settings.Instance.
            new Harmony("mods.example.duelrenown").PatchAll();
            Module.CurrentModule.GetInitialStateOptions();
        }
    }

    /// <summary>
    /// Settings file. Note that the variables must have a get AND set (XML reasons).
    /// To access it in code use Settings.Instance.SETTINGNAME.
    /// </summary>
    public class Settings : SettingsBase
    {
        public const string InstanceID = "DuelRenownSettings";
        public override string ModName => "Duel Renown";
        public override string ModuleFolderName => DuelRenownSubModule.ModFolder;

        /// <summary>
        /// The ID is serialized with the other values and equals InstanceID, the key used by both
        /// FileDatabase.Get and Settings.Instance.
        /// </summary>
        [XmlElement]
        public override string ID { get; set; } = InstanceID;

        /// <summary>
        /// Looks the settings up by InstanceID on every access and casts the result, relying on the
        /// registration done in OnSubModuleLoad.
        /// </summary>
        public static Settings Instance => (Settings)SettingsDatabase.GetSettings(InstanceID);

        [SettingProperty("Renown increase", "Enables additional renown reward for winning a hideout duel.")]
        [SettingPropertyGroup("Renown increase", isToggle: true)]
        [XmlElement]
        public bool RenownEnabled { get; set; } = true;

        [SettingProperty("Base increase", 0f, 100f, "Default = 2.0. Sets the amount of flat renown increase applied.")]
        [SettingPropertyGroup("Renown increase")]
        [XmlElement]
        public float RenownAmount { get; set; } = 2.0f;

        /// <summary>
        /// Multiplied by the initial defender count in MissionLogicPatch, so the default 0.5 adds
        /// one renown for every two defenders.
        /// </summary>
        [SettingProperty("Dynamic increase", 0f, 10f, "Default = 0.5. Multiplier for renown bonus per enemy unit, added to Base Increase.")]
        [SettingPropertyGroup("Renown increase")]
        [XmlElement]
        public float RenownCalcMult { get; set; } = 0.5f;

        [SettingProperty("Loot drop", "Enables additional loot reward for winning a hideout duel.")]
        [SettingPropertyGroup("Extra loot drop", isToggle: true)]
        [XmlElement]
        public bool LootEnabled { get; set; } = true;

        /// <summary>
        /// The number of accepted draws GetExtraPrize must reach before it stops.
        /// </summary>
        [SettingProperty("Bonus loot items", 1, 30, "Default = 1. Sets the number of additional items to drop.")]
        [SettingPropertyGroup("Extra loot drop")]
        [XmlElement]
        public int DropsNum { get; set; } = 1;

        /// <summary>
        /// When this is off, the loot cap is set to zero, which lets any listed item drop.
        /// </summary>
        [SettingProperty("Dynamic Max Value (DMV)", "Enables limitation for maximum item value based on hideout enemy count.")]
        [SettingPropertyGroup("Extra loot drop")]
        [XmlElement]
        public bool DMVEnabled { get; set; } = true;

        /// <summary>
        /// Defenders at or below this count add nothing to the cap.
        /// </summary>
        [SettingProperty("DMV: Min troop cutoff", 1, 30, 1, 100, "Default = 3. Sets the minimum enemy troop number above which drop values can begin to increase.")]
        [SettingPropertyGroup("Extra loot drop")]
        [XmlElement]
        public int TroopMinNum { get; set; } = 3;

        /// <summary>
        /// Multiplied by 3.1 and floored before use, so the default 4000 becomes 12400.
        /// </summary>
        [SettingProperty("DMV: Base Value Cap", 1, 10000, 1, 100000, "Default = 4000. Base limit for item drop values before Value Cap Modifier is applied.")]
        [SettingPropertyGroup("Extra loot drop")]
        [XmlElement]
        public int LootMinValue { get; set; } = 4000;

        /// <summary>
        /// Also multiplied by 3.1 and floored, then added once per defender above the cutoff; the
        /// default 1000 adds 3100 for each such defender.
        /// </summary>
        [SettingProperty("DMV: Value Cap Modifier", 0, 10000, 0, 100000, "Default = 1000. Multiplier for calculating maximum value cap (increase per enemy unit). Added to Base Value Cap.")]
        [SettingPropertyGroup("Extra loot drop")]
        [XmlElement]
        public int TroopCalcMult { get; set; } = 1000;

    }
}
