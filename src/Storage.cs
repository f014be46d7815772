/*
 * Runs a networked storage container whose item IDs the server fills at random and syncs to all
 * clients. They are shown in the shared StoragePanel while the local player stands in its trigger.
 * A slot click hands the ID to that player's PlayerInventory.CmdRecieveItem and empties the
 * storage slot. The player field is set only by the local player's trigger entry and cleared on
 * exit, and it gates both clicks and redraws.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public class Storage : NetworkBehaviour
{
    public GameObject[] allUsableItems;

    public GameObject[] storageSlots;
    /// <summary>
    /// Same scheme as PlayerInventory: index into allUsableItems, -1 for empty.
    /// </summary>
    public int[] items;

    Transform storagePanel;
    PlayerInventory player;

    // Use this for initialization
    void Start()
    {
        storagePanel = GameObject.Find("Canvas").transform.Find("StoragePanel");

        for (int i = 0; i < storageSlots.Length; i++)
        {
            storageSlots[i] = storagePanel.GetChild(i).gameObject;

            // Per-iteration copy so each handler keeps its own slot index.
            int copy = i;

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            entry.callback.AddListener((eventData) => { if (player != null) CmdMoveItemFromStorageToInventory(copy); });

            storageSlots[i].GetComponent<EventTrigger>().triggers.Add(entry);
        }

        if (isServer)
        {
            //Randomly generate items inside
            for (int i = 0; i < items.Length; i++)
            {
                // The int max is exclusive, so with three prefabs each slot gets -1, 0, 1 or 2,
                // and -1 leaves it empty.
                items[i] = Random.Range(-1, allUsableItems.Length);
            }

            RpcSyncStorageItems(items);
        }

        resetInventoryDisplay();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only the local player's own collider opens the panel; other players walking in change
        // nothing on this client.
        if (other.tag == "Player" && other.GetComponent<PlayerInventory>().isLocalPlayer)
        {
            player = other.GetComponent<PlayerInventory>();
            storagePanel.gameObject.SetActive(true);
            resetInventoryDisplay();
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Player" && other.GetComponent<PlayerInventory>().isLocalPlayer)
        {
            player = null;
            storagePanel.gameObject.SetActive(false);
        }
    }

    [Command]
    public void CmdMoveItemFromStorageToInventory(int storageSlot)
    {
        // Empty slots are ignored; the ID is passed on before deleteItem clears the slot and
        // syncs.
        if (player != null && items[storageSlot] != -1)
        {
            player.CmdRecieveItem(items[storageSlot]);
            deleteItem(storageSlot);
        }
    }

    public void resetInventoryDisplay()
    {
        // While no local player is near, the panel is hidden and redraws are skipped; entering the
        // trigger redraws the latest synced items.
        if (player == null)
            return;
        for (int i = 0; i < storageSlots.Length; i++)
        {
            if (items[i] >= 0 && items[i] < allUsableItems.Length)
            {
                setSlotSprite(i, getItemIdGameObject(items[i]).GetComponent<Item>().itemSprite);
            }
            else
            {
                if (storageSlots[i] != null)
                {
                    storageSlots[i].transform.GetChild(0).GetComponent<Image>().sprite = null;
                    storageSlots[i].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
                }
            }
        }
    }

    public void setSlotSprite(int slot, Sprite sprite)
    {
        if (storageSlots[slot] != null)
        {
            storageSlots[slot].transform.GetChild(0).GetComponent<Image>().sprite = sprite;
            storageSlots[slot].transform.GetChild(0).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        }
    }

    [Command]
    public void CmdRecieveItem(int itemId)
    {
        for (int i = 0; i < storageSlots.Length; i++)
        {
            if (items[i] == -1)
            {
                items[i] = itemId;
                RpcSyncStorageItems(items);
                break;
            }
        }
    }

    public void deleteItem(int slot)
    {
        items[slot] = -1;
        RpcSyncStorageItems(items);
    }

    public GameObject getItemIdGameObject(int itemID)
    {
        if (itemID >= 0 && itemID < allUsableItems.Length)
            return allUsableItems[itemID];
        else
            return null;
    }

    [ClientRpc]
    public void RpcSyncStorageItems(int[] itemIDs)
    {
        // Every client copies the array, so contents stay current even while the panel is closed.
        if (isClient)
        {
            for (int i = 0; i < itemIDs.Length; i++)
            {
                items[i] = itemIDs[i];
            }
            resetInventoryDisplay();
        }
    }
}
