// Stand-in for Unity Localization (UnityEngine.Localization with .Components, .Settings and .Tables):
// string tables live in memory; a key with no entry comes back as the key.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }

        public LocaleIdentifier(string code) { Code = code; }

        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(Code)) return null;
                try { return CultureInfo.GetCultureInfo(Code); }
                catch (CultureNotFoundException) { return null; }
            }
        }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get; set; }
    }

    public class LocalizedString
    {
        public string TableReference { get; private set; }
        public string TableEntryReference { get; private set; }

        public void SetReference(string table, string entry)
        {
            TableReference = table;
            TableEntryReference = entry;
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; } = new LocalizedString();
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
    }

    class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizationSettings : ScriptableObject
    {
        private static Locale selectedLocale;

        public static ILocalesProvider AvailableLocales { get; set; } = new LocalesProvider();

        // Until one is chosen, the first available locale is the selected one.
        public static Locale SelectedLocale
        {
            get
            {
                if (selectedLocale == null && AvailableLocales.Locales.Count > 0)
                    return AvailableLocales.Locales[0];
                return selectedLocale;
            }
            set => selectedLocale = value;
        }

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    public class LocalizedStringDatabase
    {
        private readonly List<KeyValuePair<string, StringTable>> tables = new List<KeyValuePair<string, StringTable>>();

        /// <summary>
        /// Registers a table under its collection name (null: the project's one collection, whatever
        /// name the code asks it by); its LocaleIdentifier says which locale it serves (none: every locale).
        /// </summary>
        public void AddTable(string tableCollectionName, StringTable table)
        {
            tables.Add(new KeyValuePair<string, StringTable>(tableCollectionName, table));
        }

        public string GetLocalizedString(string tableReference, string tableEntryReference, params object[] arguments)
        {
            string code = LocalizationSettings.SelectedLocale?.Identifier.Code;
            foreach (KeyValuePair<string, StringTable> t in tables)
            {
                if (t.Key != null && t.Key != tableReference) continue;
                string tableCode = t.Value.LocaleIdentifier.Code;
                if (tableCode != null && tableCode != code) continue;

                StringTableEntry entry = t.Value.GetEntry(tableEntryReference);
                if (entry == null || entry.Value == null) continue;
                if (arguments != null && arguments.Length > 0)
                    return string.Format(entry.Value, arguments);
                return entry.Value;
            }
            // A key found in no table comes back as the key itself; Unity Localization by default
            // returns a no-translation-found message instead.
            return tableEntryReference;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class SharedTableData : ScriptableObject
    {
        public class SharedTableEntry
        {
            public long Id { get; internal set; }
            public string Key { get; internal set; }
        }

        private readonly List<SharedTableEntry> entries = new List<SharedTableEntry>();
        private long nextId = 1;

        /// <summary>Adds the key with a new id; a key already present keeps its entry.</summary>
        public SharedTableEntry AddKey(string key)
        {
            foreach (SharedTableEntry e in entries)
                if (e.Key == key) return e;
            SharedTableEntry entry = new SharedTableEntry { Id = nextId++, Key = key };
            entries.Add(entry);
            return entry;
        }

        public SharedTableEntry GetEntry(long id)
        {
            foreach (SharedTableEntry e in entries)
                if (e.Id == id) return e;
            return null;
        }

        /// <summary>The key's id, or 0 when the key is not present.</summary>
        public long GetId(string key)
        {
            foreach (SharedTableEntry e in entries)
                if (e.Key == key) return e.Id;
            return 0;
        }
    }

    public class StringTableEntry
    {
        public long KeyId { get; internal set; }
        public string Value { get; set; }
    }

    public class StringTable : ScriptableObject
    {
        private readonly Dictionary<long, StringTableEntry> entries = new Dictionary<long, StringTableEntry>();

        public LocaleIdentifier LocaleIdentifier { get; set; }
        public SharedTableData SharedData { get; set; } = new SharedTableData();

        public StringTableEntry AddEntry(long keyId, string localized)
        {
            if (!entries.TryGetValue(keyId, out StringTableEntry entry))
            {
                entry = new StringTableEntry { KeyId = keyId };
                entries[keyId] = entry;
            }
            entry.Value = localized;
            return entry;
        }

        public StringTableEntry GetEntry(string key)
        {
            long id = SharedData.GetId(key);
            return entries.TryGetValue(id, out StringTableEntry entry) ? entry : null;
        }
    }
}
