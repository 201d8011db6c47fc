// Plain stand-in for the game that loads this module (the host); the game is not rebuilt. It holds
// only the types and members that DuelRenown calls, plus the state that a host sets and reads back.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;

namespace TaleWorlds.Core
{
    public enum BattleSideEnum
    {
        Defender = 0,
        Attacker = 1
    }

    public class Game
    {
        public static Game Current { get; set; }
        public ObjectManager ObjectManager { get; } = new ObjectManager();
    }

    /// <summary>
    /// Keeps one object per id, made with value 0 on its first request.
    /// </summary>
    public class ObjectManager
    {
        private readonly Dictionary<string, ItemObject> items = new Dictionary<string, ItemObject>();

        /// <summary>
        /// An unknown id gives a new item with value 0, which is then kept for that id; the game's
        /// object manager returns null for an id it holds no object for.
        /// </summary>
        public T GetObject<T>(string id) where T : ItemObject, new()
        {
            if (!items.TryGetValue(id, out var item))
            {
                items[id] = item = new T { StringId = id };
            }
            return (T)item;
        }
    }

    public class ItemObject
    {
        public string StringId { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// Counts of items, read back as a dictionary.
    /// </summary>
    public class ItemRoster : Dictionary<ItemObject, int>
    {
        public void AddToCounts(ItemObject item, int number, bool removeDepleted)
        {
            TryGetValue(item, out var count);
            this[item] = count + number;
        }
    }

    public static class Extensions
    {
        public static T GetRandomElement<T>(this T[] array)
        {
            return array[Random.Shared.Next(array.Length)];
        }
    }
}

namespace TaleWorlds.Localization
{
    public class InformationMessage
    {
        public InformationMessage(string information)
        {
            Information = information;
        }

        public string Information { get; }
    }

    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
    }

    public class Module
    {
        public static Module CurrentModule { get; } = new Module();

        /// <summary>
        /// This is always a new empty list, whereas the game returns the main-menu options that
        /// modules have added.
        /// </summary>
        public List<object> GetInitialStateOptions()
        {
            return new List<object>();
        }
    }

    public class Agent
    {
        public static Agent Main { get; set; }
        public bool Active { get; set; } = true;

        public bool IsActive()
        {
            return Active;
        }
    }

    public class MissionLogic
    {
        public void ShowBattleResults() { }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class Hero
    {
        public static Hero MainHero { get; set; }
        public float Renown { get; set; }
    }

    public class PartyBase
    {
        public static PartyBase MainParty { get; set; }
    }

    /// <summary>
    /// Keeps each party's share of the loot.
    /// </summary>
    public class MapEvent
    {
        public static MapEvent PlayerMapEvent { get; set; }
        private readonly Dictionary<PartyBase, ItemRoster> lootShares = new Dictionary<PartyBase, ItemRoster>();

        public ItemRoster ItemRosterForPlayerLootShare(PartyBase party)
        {
            if (!lootShares.TryGetValue(party, out var roster))
            {
                lootShares[party] = roster = new ItemRoster();
            }
            return roster;
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GainRenownAction
    {
        public static void Apply(Hero hero, float renownValue, bool doNotNotify)
        {
            hero.Renown += renownValue;
        }
    }
}

namespace SandBox.Source.Missions
{
    public class HideoutMissionController : TaleWorlds.MountAndBlade.MissionLogic
    {
        private class MissionSide
        {
            public MissionSide(int troops)
            {
                NumberOfActiveTroops = troops;
            }

            public int NumberOfActiveTroops { get; }
        }

        private readonly int defenderTroops;
        private MissionSide[] _missionSides;

        public HideoutMissionController(int defenderTroops)
        {
            this.defenderTroops = defenderTroops;
        }

        /// <summary>
        /// Fills the sides by BattleSideEnum: the defenders' troops, then the attacking player's side.
        /// </summary>
        public void InitializeMission()
        {
            _missionSides = new[] { new MissionSide(defenderTroops), new MissionSide(0) };
        }

        public void StartBossFightDuelMode() { }
    }
}
