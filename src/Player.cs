/*
 * Holds the player's stats, hands, backpack and lit torch, and turns damage into a heart delay
 * that drives fainting, recovery and game over. dissipateDamage and takeMoveDamage both go through
 * takeDamage. takeDamage clamps damage, recomputes heartDelay, switches the faint state along with
 * keyboard input and fade coroutines, then checks for death. PlayerSaveData mirrors this state and
 * stores the lit torch as an index into the saved backpack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerSaveData
{
    public int powerLevel;
    public int damage;
    public int totalWeight;
    public mazeDirectionIndex facingDirection;
    public int mazeLevel;
    public IntVector2 mapPosition;
    public ItemSaveData leftHand;
    public ItemSaveData rightHand;
    public List<ItemSaveData> backpack;
    public int litTorchIndex;
}


public class Player : MonoBehaviour
{
    /// <summary>
    /// Uses the hand with the lower total defense value, and the right hand on a tie. An empty or
    /// non-shield hand counts as (128&lt;&lt;8)+128 = 32896 with multipliers (128,128). Example: a
    /// left shield of 64 magical and 64 physical totals 16448, which is lower, so its multipliers
    /// are used.
    /// </summary>
    public IntVector2 defenseMultipliers
    {
        get {
            hand shieldHand = totalDefenseValueForHand(hand.kLeft) < totalDefenseValueForHand(hand.kRight) ? hand.kLeft : hand.kRight;
            return defenseMultipliersForHand(shieldHand);
        }
    }

    private IntVector2 defenseMultipliersForHand(hand h)
    {
        Shield shield = getShieldFromHand(h);
        return null == shield ? new IntVector2(128, 128) : shield.defenseMultipliers;
    }

    public void updatePosition()
    {
        Vector3 pos = transform.position;

        // Map cell (16,16) sits at the world origin, and each cell is 8 units across and 6 down
        // with y flipped. Example: (20,10) gives x 32 and y 36.
        pos.x = (mapPosition.x - 16) * 8;
        pos.y = (mapPosition.y - 16) * -6;

        transform.position = pos;
    }

    public void showMapIcon(bool show)
    {
        spriteRenderer.enabled = show;
    }

    private int totalDefenseValueForHand(hand h)
    {
        Shield shield = getShieldFromHand(h);
        // Uses the same packing as Shield.totalDefenseValue, so an empty hand compares like a
        // 128/128 shield.
        return null == shield ? (128 << 8) + 128 : shield.totalDefenseValue;
    }

    public void calcHeartDelay()
    {
        // Uses integer arithmetic. With power 100: damage 0 gives 64-18 = 46; damage 95 gives
        // 6400/290 = 22, so 4; damage 96 gives 6400/292 = 21, so 3, which is the faint level in
        // takeDamage.
        heartDelay = (64 * powerLevel) / (powerLevel + 2*damage) - 18;
    }

    public IEnumerator dissipateDamage()
    {
        // Division truncates toward zero, so damage below 64 gives 0 and nothing heals. Damage 200
        // gives -3, which heals 3 through takeDamage.
        int damageReduction = damage / -64;
        if (damageReduction < 0)
        {
            yield return StartCoroutine(takeDamage(damageReduction));
        }
        else
        {
            yield return null;
        }
        // The heart timer is restarted by name after any healing, so its wait uses the updated
        // heartDelay.
        StartCoroutine("heartSlowTimer");
    }

    public IEnumerator takeMoveDamage()
    {
        // The cost grows with carried weight; for example, weight 40 costs 40/8+3 = 8.
        yield return StartCoroutine(takeDamage(((totalWeight) / 8) + 3));
    }

    /// <summary>
    /// Negative amounts heal, and damage is floored at 0. Fainting starts when heartDelay falls to
    /// 3 or less and ends once it climbs back to 4 or more. Keyboard input stays off, with its
    /// buffer cleared, for the whole faint, and each fade coroutine finishes before the state
    /// flips. The death check runs after the faint handling, in either faint state.
    /// </summary>
    public IEnumerator takeDamage(int damageAmount)
    {
        damage += damageAmount;
        if (damage < 0)
        {
            damage = 0;
        }
        calcHeartDelay();
        if (!fainted)
        {
            if (heartDelay <= 3)
            {
                fainted = true;
                gameController.keyboardController.active = false;
                gameController.keyboardController.clearBuffer();
                yield return StartCoroutine(gameController.graphicsManager.faintFade(this));
            }
        }
        else
        {
            if (heartDelay >= 4)
            {
                yield return StartCoroutine(gameController.graphicsManager.faintRecovery(this));
                fainted = false;
                gameController.keyboardController.active = true;
                gameController.keyboardController.createPrompt(true);
            }
        }
        if (damage > powerLevel)
        {
            gameController.gameOver(false, true);
        }

        yield return null;
    }

    IEnumerator heartSlowTimer()
    {
        // The flag is cleared before the wait, so a check during the wait sees the timer as not
        // yet popped. The wait lasts heartDelay jiffies.
        heartSlowTimerPopped = false;
        yield return new WaitForSeconds(heartDelay * GameController.kJiffy);
        heartSlowTimerPopped = true;
    }

    /// <summary>
    /// A null item empties the hand without reparenting anything.
    /// </summary>
    public void putItemInHand(hand h, Item item)
    {
        if (h == hand.kLeft)
        {
            leftHand = item;
            if (null != item)
            {
                item.transform.parent = leftHandChild.transform;
            }
        }
        else
        {
            rightHand = item;
            if (null != item)
            {
                item.transform.parent = rightHandChild.transform;
            }
        }
    }

    public Item getItemFromHand(hand h)
    {
        return h == hand.kLeft ? leftHand : rightHand;
    }

    Shield getShieldFromHand(hand h)
    {
        Item handItem = getItemFromHand(h);
        // Returns null for an empty hand or for any item that is not a Shield.
        return null == handItem || !(handItem is Shield) ? null : (Shield)handItem;
    }

    public PlayerSaveData generateSaveData()
    {
        PlayerSaveData saveData = new PlayerSaveData();

        saveData.powerLevel = powerLevel;
        saveData.damage = damage;
        saveData.totalWeight = totalWeight;
        saveData.facingDirection = facingDirection;
        saveData.mazeLevel = mazeLevel;
        saveData.mapPosition = mapPosition;
        saveData.leftHand = null == leftHand ? null : leftHand.generateSaveData();
        saveData.rightHand = null == rightHand ? null : rightHand.generateSaveData();

        // -1 means the lit torch is not in the backpack. Otherwise the value is the torch's index
        // in the saved list, for example 2 when it is the third item.
        saveData.litTorchIndex = -1;
        saveData.backpack = new List<ItemSaveData>();
        foreach (Item item in backpack)
        {
            if (item == litTorch)
            {
                saveData.litTorchIndex = saveData.backpack.Count;
            }
            saveData.backpack.Add(item.generateSaveData());
        }

        return saveData;
    }

    public void loadFromSaveData(PlayerSaveData saveData)
    {
        powerLevel = saveData.powerLevel;
        damage = saveData.damage;
        totalWeight = saveData.totalWeight;
        facingDirection = saveData.facingDirection;
        mazeLevel = saveData.mazeLevel;
        mapPosition = saveData.mapPosition;

        // A hand whose saved name is empty is left as it is.
        if (string.Empty != saveData.leftHand.name)
        {
            GameObject itemGO = PrefabFactory.gameObjectForPrefabName(saveData.leftHand.name);
            if (null != itemGO)
            {
                itemGO.transform.parent = leftHandChild.transform;
                Item item = itemGO.GetComponent<Item>();
                item.loadFromSaveData(saveData.leftHand);
                leftHand = item;
            }
        }

        if (string.Empty != saveData.rightHand.name)
        {
            GameObject itemGO = PrefabFactory.gameObjectForPrefabName(saveData.rightHand.name);
            if (null != itemGO)
            {
                itemGO.transform.parent = rightHandChild.transform;
                Item item = itemGO.GetComponent<Item>();
                item.loadFromSaveData(saveData.rightHand);
                rightHand = item;
            }
        }

        // The backpack is rebuilt from scratch, and entries whose prefab cannot be made are left
        // out.
        backpack = new List<Item>();
        foreach (ItemSaveData itemSaveData in saveData.backpack)
        {
            GameObject itemGO = PrefabFactory.gameObjectForPrefabName(itemSaveData.name);
            if (null != itemGO)
            {
                itemGO.transform.parent = backpackChild.transform;
                Item item = itemGO.GetComponent<Item>();
                item.loadFromSaveData(itemSaveData);
                backpack.Add(item);
            }
        }

        // The saved index must point at a Torch in the rebuilt backpack, and that torch's burn
        // timer is restarted by name.
        if (saveData.litTorchIndex >= 0)
        {
            litTorch = (Torch)backpack[saveData.litTorchIndex];
            litTorch.StartCoroutine("torchBurnTimer");
        }
    }




    public GameController gameController;

    public int powerLevel;
    public int damage;
    public int totalWeight;
    /// <summary>
    /// Set by calcHeartDelay; it falls as damage rises relative to powerLevel.
    /// </summary>
    public int heartDelay;

    public mazeDirectionIndex facingDirection;
    public int mazeLevel;
    public IntVector2 mapPosition; // mapcoords

    public Item leftHand;
    public Item rightHand;
    public List<Item> backpack;

    public GameObject leftHandChild;
    public GameObject rightHandChild;
    public GameObject backpackChild;

    public Torch litTorch;

    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// Set true by heartSlowTimer when its wait ends.
    /// </summary>
    public bool heartSlowTimerPopped = false;
    /// <summary>
    /// Switched only inside takeDamage.
    /// </summary>
    public bool fainted = false;
}
