/*
 * Tests run one after another against the single world that Program.Load builds in the static
 * constructor, so all of them share the plug-in, items, forge and GUI. Before each test the
 * instance constructor resets that shared state: the three settings, the forge one unit from the
 * player, an empty player inventory and no open popups. Said swaps Console.Out for a StringWriter
 * around an action and returns what was written, which is how messages, popups and log lines are
 * checked.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program;
using Type = ItemDrop.ItemData.ItemType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the plug-in that the example loads, once a run, through the button as a player would.
public class PluginTests
{
    /// <summary>
    /// Fifty units from the player at the origin, past the forge's build range of 10.
    /// </summary>
    private static readonly Vector3 Far = new Vector3(50f, 0f, 0f);

    static PluginTests() => Load();

    public PluginTests()
    {
        Set("BaseReturnRate", 0.5f);
        Set("UpgradeReturnRate", 1f);
        Set("RequireStation", true);
        Forge.transform.position = Vector3.up;
        Player.m_localPlayer.GetInventory().GetAllItems().Clear();
        while (UnifiedPopup.IsVisible())
        {
            UnifiedPopup.Pop();
        }
    }

    /// <summary>
    /// Bind returns the entry already bound under the same section and key, so assigning Value
    /// changes the setting the plug-in bound rather than a new one.
    /// </summary>
    private static void Set<T>(string key, T value) => Plugin.Config.Bind("Salvage", key, value).Value = value;

    private static string Said(Action action)
    {
        StringWriter said = new StringWriter();
        Console.SetOut(said);
        action();
        return said.ToString();
    }

    private static string Click() => Said(() => Button().onClick.Invoke());

    private static string Stack(ItemDrop.ItemData item) => item.m_stack + " " + item.m_shared.m_name;

    private static YesNoPopup Popup() => (YesNoPopup)UnifiedPopup.Peek();

    private static ItemDrop.ItemData New(string name, Action<Recipe> change)
    {
        ItemDrop item = Item(name, Type.Helmet);
        change(Recipe(item, Forge, Cost(Iron, 2, 1)));
        return Gear(item, 1);
    }

    [Fact]
    public void AwakeAddsAButtonOfItsOwnBesideTakeAll()
    {
        Button take = Gui.m_takeAllButton, salvage = Button();
        Assert.Same(take.transform.parent, salvage.transform.parent);
        Assert.Empty(salvage.GetComponentsInChildren<Localize>(true));
        Assert.Empty(salvage.GetComponentsInChildren<UIGamePad>(true));
        bool tookAll = false;
        take.onClick.AddListener(() => tookAll = true);
        Open();
        Assert.Contains("Nothing to salvage", Click());
        Assert.False(tookAll);
    }

    [Fact]
    public void LabelCountsTheGearOfAnOpenChestEveryHalfSecond()
    {
        // Only the quality-2 sword counts. Wood is a material, and the other four fall out through
        // a disabled recipe, a quest item, a recipe that makes two and one that needs only one
        // ingredient. The quest flag sits on SharedData, which the cloned gear shares.
        Container chest = Open(Gear(Sword, 2), Gear(Wood, 1), New("Off", r => r.m_enabled = false),
            New("Quest", r => r.m_item.m_itemData.m_shared.m_questItem = true), New("Pair", r => r.m_amount = 2),
            New("Any", r => r.m_requireOnlyOneIngredient = true));
        Frame();
        Assert.Equal("Salvage (1)", Label());
        chest.GetInventory().GetAllItems().Add(Gear(Sword, 1));
        // Update without advancing the clock leaves the label as it was.
        Gui.gameObject.SendMessage("Update");
        Assert.Equal("Salvage (1)", Label());
        Frame();
        Assert.Equal("Salvage (2)", Label());
        Gui.Show(null);
        Frame();
        Assert.False(Button().gameObject.activeSelf);
        chest.gameObject.AddComponent<TombStone>();
        Gui.Show(chest);
        Frame();
        Assert.False(Button().gameObject.activeSelf);
    }

    [Fact]
    public void NothingToSalvageSaysWhy()
    {
        Open(Gear(Wood, 1));
        Assert.Contains("[Center] Nothing to salvage in this chest", Click());
        Forge.transform.position = Far;
        Open(Gear(Sword, 1), Gear(Sword, 2));
        Assert.EndsWith("[Center] Salvaging this gear needs a nearby Forge\n", Click());
    }

    [Fact]
    public void ClickAsksFirstListingTheRefunds()
    {
        // Ore k costs 2k with nothing per level, so at the 0.5 base rate it returns k. The popup
        // lists Ore10 down to Ore3 and folds the last two into "+ 2 more".
        ItemDrop[] ores = Enumerable.Range(1, 10).Select(i => Item("Ore" + i, Type.Material, 99)).ToArray();
        Open(New("Lamp", r => r.m_resources = ores.Select((ore, i) => Cost(ore, 2 * i + 2, 0)).ToArray()));
        Click();
        Assert.Equal("Salvage 1 item?", Popup().header);
        Assert.Equal("You get:\n" + string.Join("\n", Enumerable.Range(3, 8).Reverse().Select(i => i + " Ore" + i))
            + "\n+ 2 more", Popup().text);
        Assert.Empty(Click());
        Popup().noCallback();
        // A requirement with no item gives no materials.
        ItemDrop.ItemData rag = New("Rag", r => r.m_resources = new[] { Cost(null, 5, 5) });
        Open(rag, rag.Clone());
        Click();
        Assert.Equal("Salvage 2 items?", Popup().header);
        Assert.Equal("These items return no materials and will be destroyed.", Popup().text);
    }

    [Fact]
    public void YesSalvagesIntoTheChestThenThePlayerThenTheGroundAndNoLeavesIt()
    {
        ItemDrop.ItemData stone = Item("Stone", Type.Material).m_itemData;
        // Stone has a max stack of 1, so nine stones and the sword fill the chest's ten slots, and
        // 31 stones leave the player one free slot of 32. The quality-3 sword refunds 10 + 10 + 20
        // = 40 iron and 1 + 1 + 2 = 4 wood. Thirty iron fill the chest's freed slot, 10 take the
        // player's last slot, and the wood goes to the ground.
        Container chest = Open(Enumerable.Repeat(stone, 9).Append(Gear(Sword, 3)).ToArray());
        Player.m_localPlayer.GetInventory().GetAllItems().AddRange(Enumerable.Repeat(stone, 31));
        Click();
        Popup().noCallback();
        Assert.False(UnifiedPopup.IsVisible());
        Click();
        Assert.Contains("Chest Salvage: salvaged", Said(() => Popup().yesCallback()));
        Gui.gameObject.SendMessage("Update");
        Assert.Equal("Salvage (0)", Label());
        Assert.Equal("30 $item_Iron", Stack(chest.GetInventory().GetAllItems().Last()));
        Assert.Equal("10 $item_Iron", Stack(Player.m_localPlayer.GetInventory().GetAllItems().Last()));
        Assert.Equal("4 $item_Wood", Stack(ItemDrop.s_instances.Last().m_itemData));
        Assert.Equal(new Vector3(0f, 1f, 1f), ItemDrop.s_instances.Last().transform.position);
    }

    [Fact]
    public void SettingsChangeRefundsAndTheStationRule()
    {
        Set("BaseReturnRate", 1f);
        Set("UpgradeReturnRate", 0f);
        Open(Gear(Sword, 3));
        Click();
        // With no upgrade share, only the craft cost of 20 iron and 2 wood comes back.
        Assert.Equal("You get:\n20 Iron\n2 Wood", Popup().text);
        Forge.transform.position = Far;
        Set("RequireStation", false);
        Frame();
        Assert.Equal("Salvage (1)", Label());
    }
}
