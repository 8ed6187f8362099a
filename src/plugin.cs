/*
 * Adds a Salvage button to the chest view of the inventory screen that destroys gear and refunds
 * part of its materials. Harmony postfixes clone the Take All button when InventoryGui wakes and,
 * at most every half second during its Update, show or hide the button and refresh its count.
 * Clicking opens a yes/no popup previewing the refunds. Confirming recomputes everything against
 * the live container, removes the items and hands the materials to the chest, then the player,
 * then the ground. Static fields hold the config, button, label and refresh timer shared by the
 * patches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ChestSalvage
{
    /// <summary>
    /// The same id string is reused as the Harmony id in Awake.
    /// </summary>
    [BepInPlugin("com.seltavel.chestsalvage", "Chest Salvage", "1.0.1")]
    public class ChestSalvagePlugin : BaseUnityPlugin
    {
        private const float RefreshSeconds = 0.5f;
        private const int MaxPreviewLines = 8;

        /// <summary>
        /// Reads InventoryGui's private open container field; the code treats null as no chest
        /// being open.
        /// </summary>
        private static readonly AccessTools.FieldRef<InventoryGui, Container> CurrentContainer =
            AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");

        /// <summary>
        /// Item types counted as gear; IsGear rejects every other type, and quest items as well.
        /// </summary>
        private static readonly HashSet<ItemDrop.ItemData.ItemType> GearTypes =
            new HashSet<ItemDrop.ItemData.ItemType>
            {
                ItemDrop.ItemData.ItemType.Bow,
                ItemDrop.ItemData.ItemType.Shield,
                ItemDrop.ItemData.ItemType.TwoHandedWeapon,
                ItemDrop.ItemData.ItemType.OneHandedWeapon,
                ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft,
                ItemDrop.ItemData.ItemType.Helmet,
                ItemDrop.ItemData.ItemType.Shoulder,
                ItemDrop.ItemData.ItemType.Chest,
                ItemDrop.ItemData.ItemType.Legs,
                ItemDrop.ItemData.ItemType.Utility,
                ItemDrop.ItemData.ItemType.Hands,
                ItemDrop.ItemData.ItemType.Trinket,
                ItemDrop.ItemData.ItemType.Tool,
            };

        private static ConfigEntry<float> baseRate;
        private static ConfigEntry<float> upgradeRate;
        private static ConfigEntry<bool> requireStation;
        private static Button button;
        private static TMP_Text label;
        /// <summary>
        /// Next Time.unscaledTime at which RefreshButton does work; Salvage resets it to 0 so the
        /// count updates on the next Update.
        /// </summary>
        private static float nextRefresh;

        private void Awake()
        {
            // The config range bounds both rates, and SalvageMath.Scale clamps them again.
            baseRate = Config.Bind("Salvage", "BaseReturnRate", 0.5f,
                new ConfigDescription("Share of the crafting cost returned, rounded up.",
                new AcceptableValueRange<float>(0f, 1f)));
            upgradeRate = Config.Bind("Salvage", "UpgradeReturnRate", 1f,
                new ConfigDescription("Share of the upgrade costs returned, rounded up.",
                new AcceptableValueRange<float>(0f, 1f)));
            requireStation = Config.Bind("Salvage", "RequireStation", true,
                "Only salvage an item when the crafting station its recipe uses is in range.");

            // PatchAll on this type applies only the Harmony-attributed methods declared in this
            // class.
            new Harmony("com.seltavel.chestsalvage").PatchAll(typeof(ChestSalvagePlugin));
        }

        // Instantiate the "Take All" button so it restyles with the theme for free. Runs on every Awake.
        [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), "Awake")]
        private static void AddButton(InventoryGui __instance)
        {
            Button take = __instance.m_takeAllButton;
            button = UnityEngine.Object.Instantiate(take, take.transform.parent);
            button.name = "ChestSalvageButton";
            // A fresh event drops any click handlers copied from Take All, so the clone only runs
            // OnClick.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(OnClick);

            // The copied gamepad and localization components belong to Take All; removing them
            // leaves the label text under RefreshButton's control.
            foreach (UIGamePad pad in button.GetComponentsInChildren<UIGamePad>(true))
            {
                UnityEngine.Object.DestroyImmediate(pad);
            }
            foreach (Localize loc in button.GetComponentsInChildren<Localize>(true))
            {
                UnityEngine.Object.DestroyImmediate(loc);
            }
            label = button.GetComponentInChildren<TMP_Text>(true);

            RectTransform takeRect = (RectTransform)take.transform;
            RectTransform buttonRect = (RectTransform)button.transform;
            // Centers the clone horizontally on the shared parent at Take All's height.
            buttonRect.anchorMin = new Vector2(0.5f, buttonRect.anchorMin.y);
            buttonRect.anchorMax = new Vector2(0.5f, buttonRect.anchorMax.y);
            buttonRect.pivot = new Vector2(0.5f, buttonRect.pivot.y);
            buttonRect.anchoredPosition = new Vector2(0f, takeRect.anchoredPosition.y);
        }

        [HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), "Update")]
        private static void RefreshButton(InventoryGui __instance)
        {
            // button stays null until AddButton has run.
            if (button == null || Time.unscaledTime < nextRefresh)
            {
                return;
            }
            nextRefresh = Time.unscaledTime + RefreshSeconds;

            Container container = CurrentContainer(__instance);
            // Tombstones also carry containers, so the button is hidden when one is open.
            bool show = container != null && container.GetComponent<TombStone>() == null;
            if (button.gameObject.activeSelf != show)
            {
                button.gameObject.SetActive(show);
            }
            if (!show)
            {
                return;
            }
            // The count includes the station check, so walking away from a station changes it
            // within half a second.
            label.text = "Salvage (" + Salvageable(container.GetInventory()).Count + ")";
        }

        private static List<ItemDrop.ItemData> Salvageable(Inventory inventory)
        {
            return inventory.GetAllItems().Where(CanSalvage).ToList();
        }

        private static bool CanSalvage(ItemDrop.ItemData item)
        {
            return IsGear(item) && StationInRange(item);
        }

        private static bool IsGear(ItemDrop.ItemData item)
        {
            if (!GearTypes.Contains(item.m_shared.m_itemType) || item.m_shared.m_questItem)
            {
                return false;
            }
            // Only enabled recipes that make one item and need all of their ingredients qualify,
            // so a refund matches a single item's full cost.
            Recipe recipe = ObjectDB.instance.GetRecipe(item);
            return recipe != null && recipe.m_enabled && recipe.m_amount == 1
                && !recipe.m_requireOnlyOneIngredient;
        }

        private static CraftingStation RequiredStation(ItemDrop.ItemData item)
        {
            // Callers only reach this after IsGear has found a recipe, so GetRecipe is not null
            // here.
            return ObjectDB.instance.GetRecipe(item).GetRequiredStation(1);
        }

        private static bool StationInRange(ItemDrop.ItemData item)
        {
            CraftingStation station = RequiredStation(item);
            // A recipe with no station, or a disabled RequireStation setting, always passes;
            // otherwise a station with the same name must be in range of the local player.
            return !requireStation.Value || station == null
                || CraftingStation.HaveBuildStationInRange(station.m_name,
                    Player.m_localPlayer.transform.position) != null;
        }

        // Names the stations missing for gear that could otherwise be salvaged, or says there is nothing
        // to salvage. Like base PopupMessages, this builds an English reason.
        private static string NothingToSalvageMessage(Inventory inventory)
        {
            // Gear that fails only the station test, with each station name listed once.
            string[] missingStations = inventory.GetAllItems()
                .Where(item => IsGear(item) && !StationInRange(item))
                .Select(item => Localization.instance.Localize(RequiredStation(item).m_name))
                .Distinct().ToArray();
            return missingStations.Length == 0
                ? "Nothing to salvage in this chest"
                : "Salvaging this gear needs a nearby " + string.Join(" or ", missingStations);
        }

        private static Dictionary<ItemDrop, int> Refunds(IEnumerable<ItemDrop.ItemData> items)
        {
            Dictionary<ItemDrop, int> refunds = new Dictionary<ItemDrop, int>();
            foreach (ItemDrop.ItemData item in items)
            {
                // Sums refunds per material across all items. If GetAmount gives 10 at level 1 and
                // 5 at levels 2 and 3, a quality 3 craft resource at rates 0.5 and 1 refunds 5
                // plus 10, so 15.
                Recipe recipe = ObjectDB.instance.GetRecipe(item);
                foreach (Piece.Requirement resource in recipe.m_resources)
                {
                    // Requirements without an item are skipped.
                    if (resource.m_resItem == null)
                    {
                        continue;
                    }
                    bool upgraded = resource.m_upgraderResource;
                    int[] upgradeCosts = SalvageMath.PaidUpgradeLevels(item.m_quality,
                        item.m_shared.m_maxQuality, upgraded).Select(resource.GetAmount).ToArray();
                    int amount = SalvageMath.Refund(
                        SalvageMath.PaidOnCraft(upgraded) ? resource.GetAmount(1) : 0,
                        upgradeCosts,
                        baseRate.Value, upgradeRate.Value);
                    if (amount > 0)
                    {
                        // TryGetValue leaves existing at 0 for a material not seen yet.
                        refunds.TryGetValue(resource.m_resItem, out int existing);
                        refunds[resource.m_resItem] = existing + amount;
                    }
                }
            }
            return refunds;
        }

        private static void OnClick()
        {
            Container container = CurrentContainer(InventoryGui.instance);
            // The visibility check keeps a second popup from stacking on an open one.
            if (container == null || UnifiedPopup.IsVisible())
            {
                return;
            }
            List<ItemDrop.ItemData> items = Salvageable(container.GetInventory());
            if (items.Count == 0)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                    NothingToSalvageMessage(container.GetInventory()));
                return;
            }

            Dictionary<ItemDrop, int> refunds = Refunds(items);
            string title = "Salvage " + items.Count + (items.Count == 1 ? " item" : " items") + "?";
            // The yes callback captures this container, and Salvage checks that it is still the
            // open one.
            UnifiedPopup.Push(new YesNoPopup(title, Preview(refunds),
                () =>
                {
                    UnifiedPopup.Pop();
                    Salvage(container);
                },
                () => UnifiedPopup.Pop()));
        }

        private static string Preview(Dictionary<ItemDrop, int> refunds)
        {
            // Largest amounts come first, and at most eight lines are shown; 11 materials give
            // eight lines plus "+ 3 more".
            List<string> lines = refunds.OrderByDescending(pair => pair.Value)
                .Select(pair => pair.Value + " " + Localization.instance.Localize(pair.Key.m_itemData.m_shared.m_name))
                .ToList();
            if (lines.Count == 0)
            {
                // Reached when every refund rounds to zero, for example when both rates are 0.
                return "These items return no materials and will be destroyed.";
            }
            int more = lines.Count - MaxPreviewLines;
            string text = "You get:\n" + string.Join("\n", lines.Take(MaxPreviewLines));
            return text + (more > 0 ? "\n+ " + more + " more" : "");
        }

        // Recompute the set and refunds against the live container instead of trusting the
        // state captured when the popup opened.
        private static void Salvage(Container container)
        {
            // Does nothing if the player closed or switched chests while the popup was up.
            if (container == null || CurrentContainer(InventoryGui.instance) != container)
            {
                return;
            }
            Inventory inventory = container.GetInventory();
            List<ItemDrop.ItemData> items = Salvageable(inventory);
            Dictionary<ItemDrop, int> refunds = Refunds(items);
            Debug.Log("Chest Salvage: salvaged " + string.Join(", ", items
                .Select(i => i.m_shared.m_name + " q" + i.m_quality))
                + " for " + string.Join(", ", refunds.Select(r => r.Value + " " + r.Key.name)));
            // Items are removed before refunds are added, so their freed slots can hold materials.
            foreach (ItemDrop.ItemData item in items)
            {
                inventory.RemoveItem(item);
            }
            foreach (KeyValuePair<ItemDrop, int> refund in refunds)
            {
                Give(refund.Key, refund.Value, inventory);
            }
            nextRefresh = 0f;
        }

        private static void Give(ItemDrop item, int amount, Inventory chest)
        {
            Player player = Player.m_localPlayer;
            // Splits the amount into full stacks; 120 with a stack size of 50 becomes 50, 50 and
            // 20. Each batch goes to the chest, else the player's inventory, else it is dropped
            // just ahead of and above the player.
            int stack = Mathf.Max(item.m_itemData.m_shared.m_maxStackSize, 1);
            while (amount > 0)
            {
                int batch = Mathf.Min(amount, stack);
                amount -= batch;
                if (chest.CanAddItem(item.gameObject, batch))
                {
                    chest.AddItem(item.gameObject, batch);
                }
                else if (player.GetInventory().CanAddItem(item.gameObject, batch))
                {
                    player.GetInventory().AddItem(item.gameObject, batch);
                }
                else
                {
                    ItemDrop.DropItem(item.m_itemData.Clone(), batch,
                        player.transform.position + player.transform.forward + Vector3.up,
                        Quaternion.identity);
                }
            }
        }
    }
}
