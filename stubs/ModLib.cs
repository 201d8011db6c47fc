// Working replacement for ModLib, the settings library that the game loads beside this module; it is
// not served by any package registry. Only what DuelRenown calls is here, and there is no menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ModLib
{
    public abstract class SettingsBase
    {
        public abstract string ModName { get; }
        public abstract string ModuleFolderName { get; }
        public abstract string ID { get; set; }
    }

    /// <summary>
    /// Keeps the registered settings instances under their IDs.
    /// </summary>
    public static class SettingsDatabase
    {
        private static readonly Dictionary<string, SettingsBase> settings = new Dictionary<string, SettingsBase>();

        public static void RegisterSettings(SettingsBase instance)
        {
            settings[instance.ID] = instance;
        }

        public static SettingsBase GetSettings(string id)
        {
            return settings.TryGetValue(id, out var instance) ? instance : null;
        }
    }

    /// <summary>
    /// Reads saved settings from Modules/&lt;module folder&gt;/&lt;id&gt;.xml under the program's base folder.
    /// </summary>
    public static class FileDatabase
    {
        private static string folder;

        public static void Initialise(string moduleFolder)
        {
            folder = Path.Combine(AppContext.BaseDirectory, "Modules", moduleFolder);
        }

        public static T Get<T>(string id) where T : class
        {
            var path = Path.Combine(folder, id + ".xml");
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace ModLib.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingPropertyAttribute : Attribute
    {
        public SettingPropertyAttribute(string displayName, string hintText) { }
        public SettingPropertyAttribute(string displayName, float minValue, float maxValue, string hintText) { }
        public SettingPropertyAttribute(string displayName, int minValue, int maxValue, string hintText) { }
        public SettingPropertyAttribute(string displayName, int minValue, int maxValue, int editableMinValue, int editableMaxValue, string hintText) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingPropertyGroupAttribute : Attribute
    {
        public SettingPropertyGroupAttribute(string groupName, bool isToggle = false) { }
    }
}
