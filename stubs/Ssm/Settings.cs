// Plain stand-in for the system state manager (the SSM): one named settings store.
using System.Collections.Generic;
using Ixvera.IFace.Ssm2i;

namespace Ssm
{
    /// <summary>
    /// Keeps each value under its key; a key never set reads as "".
    /// </summary>
    public class Settings : ISettings
    {
        private readonly SsmManager mManager;
        private readonly string mName;
        private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();

        internal Settings(SsmManager manager, string name)
        {
            mManager = manager;
            mName = name;
        }

        public List<SettingItem> GetSetting(List<string> keys)
        {
            mManager.Print(mName + ": GetSetting(" + string.Join(", ", keys) + ")");
            List<SettingItem> items = new List<SettingItem>();
            lock (mValues)
            {
                foreach (string key in keys)
                {
                    items.Add(new SettingItem { Key = key, Value = mValues.GetValueOrDefault(key, "") });
                }
            }
            return items;
        }

        public void SetSetting(List<SettingItem> items)
        {
            mManager.Print(mName + ": SetSetting(" + string.Join(", ", items) + ")");
            lock (mValues)
            {
                foreach (SettingItem item in items)
                {
                    mValues[item.Key] = item.Value;
                }
            }
        }

        public PossibleValues GetPossibleValues(string key)
        {
            mManager.Print(mName + ": GetPossibleValues(" + key + ")");
            return mManager.PossibleValues.GetValueOrDefault(key, new PossibleValues());
        }
    }
}
