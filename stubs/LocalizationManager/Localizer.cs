// Stand-in for the LocalizationManager library: reads the calling plug-in's embedded
// translations/English.yml into the game's Localization.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using YamlDotNet.Serialization;

namespace LocalizationManager
{
    public static class Localizer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            // Reads English only, whatever the game's language; the library also loads other
            // languages.
            string resource = assembly.GetManifestResourceNames().Single(name => name.EndsWith("translations.English.yml"));
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
            {
                foreach (var word in new Deserializer().Deserialize<Dictionary<string, string>>(reader))
                    Localization.instance.AddWord(word.Key, word.Value);
            }
        }
    }
}
