using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace HT_ARM
{
    /// <summary>
    /// Text packs: Lang/&lt;pack&gt;.&lt;lang&gt;.json beside this assembly, each a JSON object of id to text.
    /// A language without its own file falls back to en-US; an unknown id returns the id itself.
    /// </summary>
    public static class HiTeachMultiLang
    {
        public static MLPack mlARM;
        public static MLPack mlRoster;

        /// <summary>In query mode each text's ToolTip holds its id (config ML/QUERYMODE = 1).</summary>
        public static bool isQueryMLMode;

        public static void InitML(List<string> packNames)
        {
            isQueryMLMode = HiTeachEnvironment.readHTConfig("ML", "QUERYMODE") == "1";
            foreach (string name in packNames)
            {
                MLPack pack = new MLPack(name);
                if (name == "HiTeachARM") mlARM = pack;
                else if (name == "HiTeachRoster") mlRoster = pack;
            }
        }
    }

    public class MLPack
    {
        private readonly string packName;
        private readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

        public MLPack(string packName)
        {
            this.packName = packName;
        }

        private Dictionary<string, string> load(string lang)
        {
            if (!texts.TryGetValue(lang, out Dictionary<string, string> dict))
            {
                string file = Path.Combine(Path.GetDirectoryName(typeof(MLPack).Assembly.Location), "Lang", packName + "." + lang + ".json");
                dict = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : null;
                texts[lang] = dict;
            }
            return dict;
        }

        public string GetUIString(string id)
        {
            return GetUIString(id, null);
        }

        /// <summary>Text of id in lang (null: HiTeachEnvironment.Lang).</summary>
        public string GetUIString(string id, string lang)
        {
            foreach (string l in new[] { lang ?? HiTeachEnvironment.Lang ?? "en-US", "en-US" })
            {
                Dictionary<string, string> dict = load(l);
                if (dict != null && dict.TryGetValue(id, out string text))
                    return text;
            }
            return id;
        }

        /// <summary>Sets a TextBlock's text; in query mode its ToolTip shows the id.</summary>
        public void setQueryableMLString<T>(T control, string id)
        {
            TextBlock tb = (TextBlock)(object)control;
            tb.Text = GetUIString(id);
            if (HiTeachMultiLang.isQueryMLMode)
                tb.ToolTip = id;
        }
    }
}
