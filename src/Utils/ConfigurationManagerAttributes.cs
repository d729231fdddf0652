/*
 * Display hint for config tags; false shows plain range numbers.
 */
using JetBrains.Annotations;

namespace VikingsDoSwim.Utils;

public class ConfigurationManagerAttributes
{
    [UsedImplicitly] public bool? ShowRangeAsPercent;
}
