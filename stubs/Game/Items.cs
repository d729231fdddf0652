// Stand-in for the game's prefab registry, item database, items, recipes and localization (the
// game's assembly, publicized): prefabs and items are found by the stable hash of their names.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) =>
        m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject prefab) ? prefab : null;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        UpdateItemHashes();
    }

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        UpdateItemHashes();
    }

    public void UpdateItemHashes()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
            m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) =>
        m_itemByHash.TryGetValue(name.GetStableHashCode(), out GameObject item) ? item : null;

    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(recipe => recipe.m_item.m_itemData == item);

    public StatusEffect GetStatusEffect(int nameHash) =>
        m_StatusEffects.Find(statusEffect => statusEffect.name.GetStableHashCode() == nameHash);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public Sprite GetIcon() => m_shared.m_icons[0];
    }

    /// <summary>The item's art can't be had here: its one icon is a blank placeholder.</summary>
    public class SharedData
    {
        public Sprite[] m_icons = { new Sprite() };
        public StatusEffect m_equipStatusEffect;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public float m_qualityResultAmountMultiplier = 1f;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public class CraftingStation : MonoBehaviour
{
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_translations[key] = text;

    /// <summary>Turns each $word into its translation; a word without one stays as it is.</summary>
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)",
        match => m_translations.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
}

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same in every run, unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            // The game computes this hash with another formula, so these values don't match the
            // game's hashes. They share only the property of staying stable between runs.
            int hash = 17;
            foreach (char c in str) hash = hash * 31 + c;
            return hash;
        }
    }
}
