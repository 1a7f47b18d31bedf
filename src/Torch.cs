/*
 * Tracks a torch's remaining burn as a count of timer pops and derives burnTime and light from
 * that count. Until it is revealed, a torch can carry an unrevealed child copy whose values stand
 * in for its own in light, burning and faint-torch cloning. Revealing the torch destroys the copy.
 * After torchBurnTimer has been started, checkTorchTime restarts the timer on each pop and lowers
 * burnTime by one every burnPopMultiplier pops. Save and load keep the pop counts of both the
 * torch and its copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Torch : Item
{
    public int burnTime;              // for torches
    public int lightMagical;          // for torches
    public int lightPhysical;         // for torches
    public int torchBurnTimerDelay;   // for torches
    public int numBurnPopsRemaining;
    public bool torchBurnTimerPopped = false;
    private int burnPopMultiplier;    // for torches

    public Keyword deadKeyword;

    public Torch unrevealedTorch;

    void Awake()
    {
        // Gives the number of pops per burnTime unit: 60 divided by the timer delay. Example: a
        // delay of 15 gives 4, so burnTime 100 becomes 400 pops. A delay of 0 gives 0 pops, so
        // checkTorchTime never burns the torch down.
        burnPopMultiplier = torchBurnTimerDelay == 0 ? 0 : 60 / torchBurnTimerDelay;
        numBurnPopsRemaining = burnPopMultiplier * burnTime;

        // The copy is made only for an unrevealed torch that has an unrevealedPrefab and no copy
        // yet, and it is parented under this torch.
        GameObject unrevealedGO = (!revealed && null != unrevealedPrefab) ? unrevealedPrefab.gameObject : null;
        if (null == unrevealedTorch && null != unrevealedGO)
        {
            GameObject unrevealedTorchGO = Instantiate<GameObject>(unrevealedGO, gameObject.transform);
            unrevealedTorch = unrevealedTorchGO.GetComponent<Torch>();
            unrevealedTorch.burnPopMultiplier = unrevealedTorch.torchBurnTimerDelay == 0 ? 0 : 60 / unrevealedTorch.torchBurnTimerDelay;
            unrevealedTorch.numBurnPopsRemaining = unrevealedTorch.burnPopMultiplier * unrevealedTorch.burnTime;
        }
    }

    public void torchRevealed()
    {
        if (null != unrevealedTorch)
        {
            Destroy(unrevealedTorch.gameObject);
            unrevealedTorch = null;
        }
    }

    public Torch createFaintTorch()
    {
        // Clones the copy while one exists, and this torch otherwise, then adds "faint-" to the
        // start of the clone's name.
        Torch proto = unrevealedTorch != null ? unrevealedTorch : this;
        GameObject faintTorchGO = Instantiate<GameObject>(proto.gameObject);
        faintTorchGO.name = "faint-" + faintTorchGO.name;
        return faintTorchGO.GetComponent<Torch>();
    }

    public IntVector2 calcTorchlight()
    {
        Torch proto = unrevealedTorch != null ? unrevealedTorch : this;
        return new IntVector2(proto.lightMagical, proto.lightPhysical);
    }


    public IEnumerator torchBurnTimer()
    {
        torchBurnTimerPopped = false;
        // The delay is in seconds, unlike the jiffy-scaled heart timer.
        yield return new WaitForSeconds(torchBurnTimerDelay);
        torchBurnTimerPopped = true;
    }

    /// <summary>
    /// Returns true only when a pop completes a whole burnTime unit. Example with multiplier 4 and
    /// 400 pops: pops to 399, 398 and 397 return false; the pop to 396 sets burnTime 99 and caps
    /// both light values at 99. At burnTime 5 or less the torch takes deadKeyword as its adjective
    /// and is revealed. If the copy was burning, its values move to this torch and the copy is
    /// destroyed.
    /// </summary>
    public bool checkTorchTime()
    {
        if (torchBurnTimerPopped)
        {
            StartCoroutine("torchBurnTimer");
            Torch proto = unrevealedTorch != null ? unrevealedTorch : this;
            // Returns before the modulo when no pops are left, which also covers a multiplier of
            // 0.
            if (proto.numBurnPopsRemaining == 0)
            {
                return false;
            }
            if (--proto.numBurnPopsRemaining % proto.burnPopMultiplier == 0)
            {
                proto.burnTime = proto.numBurnPopsRemaining / proto.burnPopMultiplier;
                proto.lightMagical = Mathf.Min(proto.lightMagical, proto.burnTime);
                proto.lightPhysical = Mathf.Min(proto.lightPhysical, proto.burnTime);
                if (proto.burnTime <= 5)
                {
                    adjective = deadKeyword;
                    revealed = true;
                    if (this != proto)
                    {
                        numBurnPopsRemaining = proto.numBurnPopsRemaining;
                        burnTime = proto.burnTime;
                        lightMagical = proto.lightMagical;
                        lightPhysical = proto.lightPhysical;
                        torchRevealed();
                    }
                }
                return true;
            }
        }
        return false;
    }

    public override ItemSaveData generateSaveData()
    {
        ItemSaveData saveData = base.generateSaveData();

        saveData.numBurnPopsRemaining = numBurnPopsRemaining;
        // Stored as 0 when there is no copy.
        saveData.unrevealedNumBurnPopsRemaining = (null == unrevealedTorch) ? 0 : unrevealedTorch.numBurnPopsRemaining;

        return saveData;
    }

    public override void loadFromSaveData(ItemSaveData saveData)
    {
        base.loadFromSaveData(saveData);

        // burnTime is rebuilt from saved pops; with a zero delay there are no pops and it stays.
        burnPopMultiplier = torchBurnTimerDelay == 0 ? 0 : 60 / torchBurnTimerDelay;
        numBurnPopsRemaining = saveData.numBurnPopsRemaining;
        burnTime = burnPopMultiplier == 0 ? burnTime : numBurnPopsRemaining / burnPopMultiplier;
        lightMagical = Mathf.Min(lightMagical, burnTime);
        lightPhysical = Mathf.Min(lightPhysical, burnTime);

        // The copy is destroyed first, so the copy's restore below runs only for unrevealed
        // torches.
        if (saveData.revealed)
        {
            torchRevealed();
        }

        if (null != unrevealedTorch)
        {
            unrevealedTorch.burnPopMultiplier = unrevealedTorch.torchBurnTimerDelay == 0 ? 0 : 60 / unrevealedTorch.torchBurnTimerDelay;
            unrevealedTorch.numBurnPopsRemaining = saveData.unrevealedNumBurnPopsRemaining;
            unrevealedTorch.burnTime = unrevealedTorch.burnPopMultiplier == 0 ? unrevealedTorch.burnTime : unrevealedTorch.numBurnPopsRemaining / unrevealedTorch.burnPopMultiplier;
            unrevealedTorch.lightMagical = Mathf.Min(unrevealedTorch.lightMagical, unrevealedTorch.burnTime);
            unrevealedTorch.lightPhysical = Mathf.Min(unrevealedTorch.lightPhysical, unrevealedTorch.burnTime);
        }
    }
}
