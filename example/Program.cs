// Does the game's part: loads the module named in Modules/DuelRenown/SubModule.xml, then plays one
// hideout boss duel against the number of defenders given first; a second argument "lost" loses it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SandBox.Source.Missions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

var subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Modules", "DuelRenown", "SubModule.xml")).Descendants("SubModule").Single();
string Value(string name) => subModule.Element(name).Attribute("value").Value;
var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, Value("DLLName")));
var module = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(Value("SubModuleClassType"), true));
typeof(MBSubModuleBase).GetMethod("OnSubModuleLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, null);

Game.Current = new Game();
Hero.MainHero = new Hero();
PartyBase.MainParty = new PartyBase();
MapEvent.PlayerMapEvent = new MapEvent();
Agent.Main = new Agent();

var mission = new HideoutMissionController(int.Parse(args[0]));
mission.InitializeMission();
mission.StartBossFightDuelMode();
Agent.Main.Active = args.ElementAtOrDefault(1) != "lost";
mission.ShowBattleResults();

Console.WriteLine($"Renown: {Hero.MainHero.Renown}");
foreach (var (item, count) in MapEvent.PlayerMapEvent.ItemRosterForPlayerLootShare(PartyBase.MainParty))
{
    Console.WriteLine($"Loot: {item.StringId} x{count}");
}
