/*
 * Keeps a networked list of item IDs for each player, draws it in the local inventory panel and
 * equips the item in the selected slot. The server owns the items array. Cmd methods change it,
 * and RpcSyncInventoryItems copies it to the owning client, which then redraws every slot.
 * Clicking a slot highlights it and asks the server to equip that slot. The server then destroys
 * any held item and spawns a fresh copy of the slot's prefab with client authority. Storage adds
 * items by calling CmdRecieveItem.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayerInventory : NetworkBehaviour
{
    /// <summary>
    /// Item prefabs indexed by item ID; getItemIdGameObject maps an ID to its prefab and returns
    /// null outside 0 to Length-1.
    /// </summary>
    public GameObject[] allUsableItems;

    public GameObject[] inventorySlots;
    /// <summary>
    /// Item ID per slot, with -1 marking an empty slot; the server edits it and pushes the whole
    /// array to the owner.
    /// </summary>
    public int[] items;

    [HideInInspector]
    public GameObject heldItem;
    [HideInInspector]
    public int currentSelected;

    // Use this for initialization
    void Start()
    {
        // Only the owning client binds its slots to the children of InventoryPanel, in child
        // order, so slot i is the i-th child.
        if (isLocalPlayer)
        {
            Transform panel = GameObject.Find("Canvas").transform.Find("InventoryPanel");

            for (int i = 0; i < inventorySlots.Length; i++)
            {
                inventorySlots[i] = panel.GetChild(i).gameObject;

                // A fresh local per iteration keeps each click handler bound to its own index;
                // capturing i would give every handler the loop's final value.
                int copy = i;

                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerClick;
                entry.callback.AddListener((eventData) => { selectedSlot(copy); });

                inventorySlots[i].GetComponent<EventTrigger>().triggers.Add(entry);
            }
        }

        if (isServer)
        {
            // Sends the server's starting contents so the owner's copy matches before any change.
            RpcSyncInventoryItems(items);
        }
        resetInventoryDisplay();
    }

    void Update()
    {
        if (isLocalPlayer)
        {
            if (Input.GetKey(KeyCode.Delete)) {
                CmdDeleteItem(currentSelected);

                // Sent after the delete so the server sees the slot already empty; equipping then
                // only destroys the held item.
                CmdEquipSlotItem(currentSelected);
            }
        }
    }

    public void selectedSlot(int slotNum)
    {
        for (int i = 0; i < inventorySlots.Length; i++)
        {
            inventorySlots[i].GetComponent<Image>().color = Color.white;
        }
        inventorySlots[slotNum].GetComponent<Image>().color = Color.blue;

        currentSelected = slotNum;

        CmdEquipSlotItem(currentSelected);
    }

    public void resetInventoryDisplay()
    {
        for (int i = 0; i < inventorySlots.Length; i++)
        {
            // Any ID outside the prefab table, including -1, clears the slot by dropping its
            // sprite and setting alpha to 0.
            if (items[i] >= 0 && items[i] < allUsableItems.Length)
            {
                setSlotSprite(i, getItemIdGameObject(items[i]).GetComponent<Item>().itemSprite);
            }
            else
            {
                if (inventorySlots[i] != null)
                {
                    inventorySlots[i].transform.GetChild(0).GetComponent<Image>().sprite = null;
                    inventorySlots[i].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
                }
            }
        }
    }

    public void setSlotSprite(int slot, Sprite sprite)
    {
        if (inventorySlots[slot] != null)
        {
            inventorySlots[slot].transform.GetChild(0).GetComponent<Image>().sprite = sprite;
            inventorySlots[slot].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        }
    }

    [Command]
    public void CmdEquipSlotItem(int slot)
    {
        if(heldItem != null)
        {
            Destroy(heldItem);
        }
        if (items[slot] != -1)
        {
            GameObject tmp = getItemIdGameObject(items[slot]);
            if(tmp != null)
            {
                // The copy is parented to the second child of this player's transform.
                heldItem = Instantiate(tmp, transform.GetChild(1));
                heldItem.GetComponent<Gun>().parentID = netId;
                NetworkServer.SpawnWithClientAuthority(heldItem, gameObject);
            }
        }
    }

    [Command]
    public void CmdRecieveItem(int itemId)
    {
        for (int i = 0; i < inventorySlots.Length; i++)
        {
            // Fills the first empty slot only; if every slot is taken, the item is not stored and
            // no sync is sent.
            if (items[i] == -1)
            {
                items[i] = itemId;
                RpcSyncInventoryItems(items);
                break;
            }
        }
    }

    [Command]
    public void CmdDeleteItem(int slot)
    {
        items[slot] = -1;
        RpcSyncInventoryItems(items);
    }

    public GameObject getItemIdGameObject(int itemID)
    {
        if (itemID >= 0 && itemID < allUsableItems.Length)
            return allUsableItems[itemID];
        else
            return null;
    }

    [ClientRpc]
    public void RpcSyncInventoryItems(int[] itemIDs)
    {
        // Only the owning client copies and redraws; other clients ignore the array.
        if (isLocalPlayer)
        {
            for (int i = 0; i < itemIDs.Length; i++)
            {
                items[i] = itemIDs[i];
            }
            resetInventoryDisplay();
        }
    }

    public bool hasWeapon()
    {
        for (int i = 0; i < items.Length; i++)
        {
            // Any non-empty slot counts, whatever item it holds.
            if (items[i] != -1)
            {
                return true;
            }
        }
        return false;
    }
}
