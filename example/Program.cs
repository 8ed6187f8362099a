// The host's part: loads Chest Salvage, builds a small world, opens a chest and clicks Salvage, then Yes.
using System;
using System.Linq;
using ChestSalvage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Type = ItemDrop.ItemData.ItemType;

/// <summary>
/// Holds the shared world in static fields; the tests import the class with using static and reuse
/// Load and the helpers.
/// </summary>
public static class Program
{
    public static ChestSalvagePlugin Plugin;
    public static InventoryGui Gui;
    public static CraftingStation Forge;
    public static ItemDrop Iron, Wood, Sword;

    public static void Main()
    {
        // Load must come first. It creates the plug-in, then the world, and the GUI last, so
        // InventoryGui's Awake runs with the plug-in already in place; AddComponent runs Awake at
        // once.
        Load();
        Container chest = Open(Gear(Sword, 1), Gear(Sword, 3), Gear(Wood, 1));
        // Advances the clock half a second and sends Update, after which the button's label shows
        // the new count.
        Frame();
        Console.WriteLine("Button: " + Label());
        Button().onClick.Invoke();
        Console.WriteLine("> Yes");
        ((YesNoPopup)UnifiedPopup.Peek()).yesCallback();
        Frame();
        Console.WriteLine("Button: " + Label() + "\nChest: " + string.Join(", ", chest.GetInventory().GetAllItems()
            .Select(item => item.m_stack + " " + Localization.instance.Localize(item.m_shared.m_name))));
        Button().onClick.Invoke();
    }

    public static void Load()
    {
        Plugin = new GameObject("BepInEx_Manager").AddComponent<ChestSalvagePlugin>();
        new GameObject("ObjectDB").AddComponent<ObjectDB>();
        new GameObject("Player").AddComponent<Player>();
        Forge = new GameObject("Forge").AddComponent<CraftingStation>();
        // The name keeps its $, while the word is added without it, because Localize strips the $
        // before looking it up.
        Forge.m_name = "$piece_forge";
        // Three units from the origin, where the player stands, inside the default build range of
        // 10.
        Forge.transform.position = new Vector3(3f, 0f, 0f);
        Localization.instance.AddWord("piece_forge", "Forge");
        Iron = Item("Iron", Type.Material, 30);
        Wood = Item("Wood", Type.Material, 50);
        Sword = Item("Sword", Type.OneHandedWeapon, 1, 4);
        // Iron costs 20 to craft, and GetAmount gives 10 more for quality 2 and 20 for quality 3.
        Recipe(Sword, Forge, Cost(Iron, 20, 10), Cost(Wood, 2, 1));
        Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
    }

    public static ItemDrop Item(string name, Type type, int maxStack = 1, int maxQuality = 1)
    {
        ItemDrop item = new GameObject(name).AddComponent<ItemDrop>();
        item.m_itemData.m_shared = new ItemDrop.ItemData.SharedData
        {
            m_name = "$item_" + name, m_itemType = type, m_maxStackSize = maxStack, m_maxQuality = maxQuality,
        };
        Localization.instance.AddWord("item_" + name, name);
        return item;
    }

    public static Piece.Requirement Cost(ItemDrop item, int amount, int perLevel) =>
        new Piece.Requirement { m_resItem = item, m_amount = amount, m_amountPerLevel = perLevel };

    public static Recipe Recipe(ItemDrop item, CraftingStation station, params Piece.Requirement[] resources)
    {
        Recipe recipe = new Recipe { m_item = item, m_craftingStation = station, m_resources = resources };
        ObjectDB.instance.m_recipes.Add(recipe);
        return recipe;
    }

    public static ItemDrop.ItemData Gear(ItemDrop item, int quality)
    {
        // Clone is a member-wise copy, so the copy shares the prefab's SharedData and still
        // matches its recipe by name, while the quality changes only on the copy.
        ItemDrop.ItemData gear = item.m_itemData.Clone();
        gear.m_quality = quality;
        return gear;
    }

    public static Container Open(params ItemDrop.ItemData[] items)
    {
        Container chest = new GameObject("Chest").AddComponent<Container>();
        // Items go straight into the list, with no slot or stacking checks.
        chest.GetInventory().GetAllItems().AddRange(items);
        Gui.Show(chest);
        return chest;
    }

    public static void Frame()
    {
        Time.unscaledTime += 0.5f;
        Gui.gameObject.SendMessage("Update");
    }

    /// <summary>
    /// The salvage button is looked up by name among Take All's siblings.
    /// </summary>
    public static Button Button() => Gui.m_takeAllButton.transform.parent.GetComponentsInChildren<Button>(true)
        .First(button => button.name == "ChestSalvageButton");

    public static string Label() => Button().GetComponentInChildren<TMP_Text>(true).text;
}
