// Stand-in for the host game Valheim, in its global namespace: messages and popups print to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Button m_takeAllButton;
    private Container m_currentContainer;

    // Builds the Take All button as the game's prefab holds it.
    private void Awake()
    {
        instance = this;
        GameObject panel = new GameObject("Container", typeof(RectTransform));
        panel.transform.parent = transform;
        GameObject take = new GameObject("TakeAll", typeof(RectTransform), typeof(Button), typeof(UIGamePad));
        take.transform.parent = panel.transform;
        new GameObject("Text", typeof(TMP_Text), typeof(Localize)).transform.parent = take.transform;
        m_takeAllButton = take.GetComponent<Button>();
    }

    /// <summary>
    /// Empty here, while the game's InventoryGui.Update runs the inventory screen every frame.
    /// </summary>
    private void Update() { }

    /// <summary>
    /// Only records the container, whereas the game's Show also opens the inventory.
    /// </summary>
    public void Show(Container container) => m_currentContainer = container;
}

public class UIGamePad : MonoBehaviour { }

public class Localize : MonoBehaviour { }

public class TombStone : MonoBehaviour { }

public class Container : MonoBehaviour
{
    private readonly Inventory m_inventory = new Inventory(5, 2);

    public Inventory GetInventory() => m_inventory;
}

public class Inventory
{
    private readonly int m_slots;
    private readonly List<ItemDrop.ItemData> m_inventory = new();

    public Inventory(int width, int height) => m_slots = width * height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    /// <summary>
    /// Compares the item count with width times height, while the game's Inventory places items on
    /// a grid of positions.
    /// </summary>
    public bool CanAddItem(GameObject prefab, int stack) =>
        StackWithRoom(prefab, stack) != null || m_inventory.Count < m_slots;

    public void AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData stack = StackWithRoom(prefab, amount);
        if (stack == null)
        {
            stack = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            stack.m_stack = 0;
            m_inventory.Add(stack);
        }
        stack.m_stack += amount;
    }

    private ItemDrop.ItemData StackWithRoom(GameObject prefab, int amount)
    {
        ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
        return m_inventory.FirstOrDefault(item => item.m_shared.m_name == shared.m_name
            && item.m_stack + amount <= shared.m_maxStackSize);
    }
}

public class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new();
    public ItemData m_itemData = new ItemData();

    public static void DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        ItemDrop drop = new GameObject(item.m_shared.m_name).AddComponent<ItemDrop>();
        drop.transform.position = position;
        drop.m_itemData = item;
        item.m_stack = amount;
        s_instances.Add(drop);
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1, m_quality = 1;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public enum ItemType
        {
            Material, OneHandedWeapon, Bow, Shield, Helmet, Chest, Legs, Hands, TwoHandedWeapon,
            Tool, Shoulder, Utility, TwoHandedWeaponLeft, Trinket,
        }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public int m_maxStackSize = 1, m_maxQuality = 1;
            public bool m_questItem;
        }
    }
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1;
        public bool m_upgraderResource;

        public int GetAmount(int level) => level <= 1 ? m_amount : (level - 1) * m_amountPerLevel;
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true, m_requireOnlyOneIngredient;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources;

    public CraftingStation GetRequiredStation(int quality) => m_craftingStation;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<Recipe> m_recipes = new();

    private void Awake() => instance = this;

    public Recipe GetRecipe(ItemDrop.ItemData item) =>
        m_recipes.FirstOrDefault(recipe => recipe.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> m_allStations = new();
    public string m_name;
    public float m_rangeBuild = 10f;

    private void Awake() => m_allStations.Add(this);

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        m_allStations.FirstOrDefault(station => station.m_name == name
            && Vector3.Distance(station.transform.position, point) < station.m_rangeBuild);
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private readonly Inventory m_inventory = new Inventory(8, 4);

    private void Awake() => m_localPlayer = this;

    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine("[" + type + "] " + msg);
}

public class MessageHud
{
    public enum MessageType { Center }
}

public class Localization
{
    public static readonly Localization instance = new Localization();
    private readonly Dictionary<string, string> m_words = new();

    public void AddWord(string key, string word) => m_words[key] = word;

    /// <summary>
    /// Looks up only a whole string that starts with $, whereas the game's Localization also
    /// replaces $ words inside longer text.
    /// </summary>
    public string Localize(string text) =>
        text.StartsWith("$") && m_words.TryGetValue(text.Substring(1), out string word) ? word : text;
}

public delegate void PopupButtonCallback();

public abstract class PopupBase { }

public class YesNoPopup(string header, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback)
    : PopupBase
{
    public readonly string header = header, text = text;
    public readonly PopupButtonCallback yesCallback = yesCallback, noCallback = noCallback;

    public override string ToString() => header + "\n" + text;
}

public static class UnifiedPopup
{
    private static readonly Stack<PopupBase> popups = new();

    public static bool IsVisible() => popups.Count > 0;

    public static void Push(PopupBase popup)
    {
        popups.Push(popup);
        Console.WriteLine(popup);
    }

    public static void Pop() => popups.Pop();

    public static PopupBase Peek() => popups.FirstOrDefault();
}
