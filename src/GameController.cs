/*
 * Runs the game: it keeps settings, starts a new game or the demo, runs the command loop, works
 * out combat, handles level changes, and saves and loads games. Control starts in Start, goes
 * through startNewGame, and after the intro fade or prepare message reaches
 * prepareMessageComplete, which starts a game, starts the demo, or resumes after a climb. From
 * then on, scheduler restarts itself after each pass. Each pass drains typed commands through
 * executeCommand, applies player timers, spawns creatures on a timer, and lets ready creatures
 * act. currentMazeLevel, currentMaze, player, examineMode, climbing and wizardDead are shared by
 * all these steps. Many steps stop every coroutine to end the loop before changing level or state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The whole saved game, written as JSON under one PlayerPrefs key.
/// </summary>
[Serializable]
public class GameSaveData {
	public MazeManagerSaveData mazeManager;
	public CreatureManagerSaveData creatureManager;
	public GameControllerSaveData gameController;
}

[Serializable]
public class GameControllerSaveData {
	public int heartIndex;
	public screenTypeIndex currentScreenType;
	public int currentMazeLevel;
	public bool wizardDead;
	public PlayerSaveData player;
}

public class GameController : MonoBehaviour
{

    public static GameController sharedController;

    /// <summary>
    /// One timing unit in seconds. Heart delays are counted in these units.
    /// </summary>
    public const float kJiffy = 0.017f;
    const float kMoveDelay = 0.25f;

    /// <summary>
    /// Shown for an empty hand and used to recognise an empty flask.
    /// </summary>
    const string kEmptyString = "EMPTY";

    /// <summary>
    /// Signature of commands that finish at once and report success. executeCommand shows the
    /// prompt on true and a bad-command message on false.
    /// </summary>
    private delegate bool instantCommandWithResults(Keyword[] kWords);

    public Screen screen;
    public KeyboardController keyboardController;
    public BitmapManager bitmapManager;
    public MazeManager mazeManager;
    public VerticalFeatureManager vfManager;
    public GraphicsManager graphicsManager;
    public GameObject menu;
    public GameObject quitButton;
    public Slider volumeSlider;
    public Slider creatureSpeedSlider;
    public int creatureSpeed;

    public GameObject[] playerPrefabs;
    public GameObject heartBase;
    public GameObject[] heartGroups;
    public GameObject[] heartsLarge;
    public AudioSource[] heartSounds;
    public AudioSource creatureHitPlayerSound;
    public AudioSource playerHitCreatureSound;
    public AudioSource playerKilledCreatureSound;
    public AudioSource playerHitWallSound;

    public GameObject emptyFlaskPrefab;

    public GameObject goldRingPrefab;
    public GameObject wizardDeadTorchPrefab;

    public Item emptyHandItem;

    public int statusScreenMaxChars;

    public float moveDelay = kMoveDelay;

    public bool playingGame = false;
    public bool gamePaused = false;
    public bool examineMode;
    public bool wizardDead = false;
    bool climbing = false;
    int heartIndex;

    screenTypeIndex currentScreenType;
    int currentMazeLevel;
    /// <summary>
    /// Set by generateCreatureTimer after its wait. scheduler checks it to decide whether to spawn
    /// a creature.
    /// </summary>
    bool generateCreaturePopped;

    public Maze currentMaze;
    public Player player;

    public string saveGameName;

    Coroutine currentSchedulerTask;
    public Coroutine currentSoundTask;
    Coroutine executePlayerCommandTask;
    Coroutine playerCommandTask;

    public DemoCommand[] demoCommands;
    /// <summary>
    /// Tracks the demo's progress. -1 means not started, and other negative values mean the demo is
    /// waiting before the command of that number.
    /// </summary>
    int demoCommandIndex;


    // Use this for initialization
    void Start()
    {
        // Restores saved volume and creature speed, defaulting to 0.5 and 10 when none are stored.
        setSliderValues();
        sharedController = this;
        var statusScreenFrame = screen.screenFrame(drawableScreenIndex.kStatusScreen);
        // The status line's width in characters. For example, a 320-pixel frame with 8-pixel
        // characters gives 40.
        statusScreenMaxChars = statusScreenFrame.width / KeyboardController.kCharWidth;
        vfManager.createFromOrigGameInfo();
        // Runs the intro and demo path with playingGame false.
        startNewGame(true);
    }


    public void quitGame()
    {
        Application.Quit();
    }


    void setSliderValues()
    {
        var newVolume = PlayerPrefs.GetFloat("volume", 0.5f);
        volumeSlider.value = newVolume;
        AudioListener.volume = newVolume;
        creatureSpeed = PlayerPrefs.GetInt("creatureSpeed", 10);
        creatureSpeedSlider.value = creatureSpeed;
    }


    public void creatureSpeedChanged()
    {
        // The slider value is rounded to an int before it is stored in PlayerPrefs.
        creatureSpeed = Mathf.RoundToInt(creatureSpeedSlider.value);
        PlayerPrefs.SetInt("creatureSpeed", creatureSpeed);
    }


    public void volumeChanged()
    {
        var newVolume = volumeSlider.value;
        PlayerPrefs.SetFloat("volume", newVolume);
        AudioListener.volume = newVolume;
    }


    public void togglePause()
    {
        pauseGame(!gamePaused);
    }


    public void pauseGame(bool pause)
    {
        gamePaused = pause;
        // A timeScale of 0 freezes every WaitForSeconds in the game, including the heartbeat,
        // creature spawn and move delays, until the game is unpaused.
        Time.timeScale = (pause ? 0 : 1);
        // Typing is allowed only when unpaused, in a game, with a player who has not fainted, and
        // with the map hidden.
        keyboardController.active = !pause && playingGame && null != player && !player.fainted && !screen.showingMap;
        menu.SetActive(pause);
    }

    /// <summary>
    /// Tears down the current run and sets the stripe screen. restartIntro true starts the intro
    /// fade with typing off. restartIntro false goes straight to the prepare message with typing
    /// on. Both paths end by regenerating the mazes.
    /// </summary>
    public void startNewGame(bool restartIntro)
    {
        StopAllCoroutines();
        graphicsManager.StopAllCoroutines();
        graphicsManager.destroyFaintTorch();
        if (null != player)
        {
            // Hides the map before destroying the player, since showMap reads game state that
            // depends on the current run.
            showMap(false, false);
            Destroy(player.gameObject);
            player = null;
        }
        examineMode = false;
        wizardDead = false;
        pauseGame(false);
        keyboardController.clearBuffer();

        generateCreaturePopped = false;

        heartBase.SetActive(false);

        currentScreenType = screenTypeIndex.kBlackScreenWithStripe;
        screen.changeToScreen(currentScreenType);

        if (restartIntro)
        {
            playingGame = false;
            keyboardController.active = false;
            StartCoroutine(graphicsManager.fadeWizard(wizardFadeType.kBeforeGame));
        }
        else
        {
            playingGame = true;
            keyboardController.active = true;
            graphicsManager.StartCoroutine("displayPrepareMessage");
        }

        mazeManager.generateOriginalMazes(true);
    }


    /// <summary>
    /// Continues after the prepare message. With climbing set, it rebuilds the view on the new
    /// level. Otherwise it starts a real game or the demo, depending on playingGame.
    /// </summary>
    public void prepareMessageComplete()
    {
        examineMode = false;
        if (climbing)
        {
            climbing = false;
            // Flips between the striped and plain black screen on each level change.
            currentScreenType = (currentScreenType == screenTypeIndex.kBlackScreenWithStripe ? screenTypeIndex.kBlackScreen : screenTypeIndex.kBlackScreenWithStripe);
            screen.changeToScreen(currentScreenType);
            // Switches to the other heart group, 0 to 1 or 1 to 0, on each level change.
            startHeart(0 == heartIndex ? 1 : 0);
            refreshStatusScreen();
            currentMaze.drawPlayersView(player, false, false, false, null);
            keyboardController.createPrompt(true);
            mazeManager.creatureManager.randomizeCreaturePositions(currentMaze);
            // Once the wizard is dead, -1 keeps every creature inactive on every level.
            mazeManager.creatureManager.activateCreaturesOnLevel(wizardDead ? -1 : currentMazeLevel, true);
            StartCoroutine("generateCreatureTimer");
            StartCoroutine("scheduler");
        }
        else if (playingGame)
            startGame();
        else
            StartCoroutine("startDemo");
    }


    /// <summary>
    /// Begins a real game on the first level. The heartbeat, the creature spawn timer and the
    /// scheduler all start here.
    /// </summary>
    void startGame()
    {
        currentMazeLevel = (int)mazeLevelIndex.kFirst;
        currentMaze = mazeManager.mazeList[currentMazeLevel];
        var playerGO = Instantiate(playerPrefabs[(int)playertype.kPlayer]);
        player = playerGO.GetComponent<Player>();
        player.gameController = this;
        startHeart(0);
        player.StartCoroutine("heartSlowTimer");
        refreshStatusScreen();
        currentMaze.drawPlayersView(player, false, false, false, null);
        keyboardController.createPrompt(true);
        mazeManager.creatureManager.activateCreaturesOnLevel((int)mazeLevelIndex.kFirst, true);
        StartCoroutine("generateCreatureTimer");
        StartCoroutine("scheduler");
    }


    /// <summary>
    /// The demo runs on the third level with a demo player. It shows the map for three seconds
    /// before the heartbeat and scheduler start, and it uses no creature spawn timer.
    /// </summary>
    IEnumerator startDemo()
    {
        currentMazeLevel = (int)mazeLevelIndex.kThird;
        currentMaze = mazeManager.mazeList[currentMazeLevel];
        var playerGO = Instantiate(playerPrefabs[(int)playertype.kDemoPlayer]);
        player = playerGO.GetComponent<Player>();
        player.gameController = this;
        yield return StartCoroutine("showMapForDemo");
        startHeart(0);
        player.StartCoroutine("heartSlowTimer");
        refreshStatusScreen();
        currentMaze.drawPlayersView(player, false, false, false, null);
        mazeManager.creatureManager.activateCreaturesOnLevel((int)mazeLevelIndex.kThird, true);
        demoCommandIndex = -1;
        keyboardController.createPrompt(true);
        StartCoroutine("scheduler");
    }


    IEnumerator showMapForDemo()
    {
        // The map is shown with seerScroll true, so creatures and items appear on it as well.
        showMap(true, true);
        yield return new WaitForSeconds(3f);
        showMap(false, false);
    }


    /// <summary>
    /// Called once per scheduler pass outside play, and types at most one scripted command per
    /// call. For example, starting from -1 it waits 1.5 s and runs command 0, so the index becomes
    /// 1. At index 2 it waits 1.35 s and changes the index to -2. The next call flips it back to 2
    /// and runs command 2. Past the last command it waits 3 s and restarts the intro.
    /// </summary>
    IEnumerator addDemoKeywordsToBuffer()
    {
        if (demoCommandIndex == -1)
        {
            yield return new WaitForSeconds(1.5f);
            demoCommandIndex++;
        }
        if (demoCommandIndex == 2 || demoCommandIndex == 7 || demoCommandIndex == 8)
        {
            yield return new WaitForSeconds(1.35f);
            demoCommandIndex *= -1; // see if we're waiting to show the results of the last command (all negatives are doing this).
        }
        else if (demoCommandIndex < demoCommands.Length)
        {
            demoCommandIndex *= (demoCommandIndex < -1 ? -1 : 1);   // if waiting to show results, turn back around to positive number.
            int keywordIndex = 0;
            var keywords = demoCommands[demoCommandIndex++].keywords;
            foreach (var keyword in keywords)
            {
                keyboardController.addStringToBuffer(keyword.name + " ");
                keyboardController.processbuffer();
                keywordIndex++;
                // Waits 1.75 s between keywords and does not wait after the last one.
                yield return new WaitForSeconds((keywordIndex == keywords.Length ? 0f : 1.75f));
            }
            // kEnterString is added after the keywords to move on to showing the results, as with a
            // real command.
            keyboardController.addStringToBuffer(KeyboardController.kEnterString);  // do the "command" that moves to verifying results.
        }
        else
        {
            yield return new WaitForSeconds(3f);
            startNewGame(true);
        }
    }


    public void toggleMap()
    {
        if (null != player)
            showMap(!screen.showingMap, true);
    }


    /// <summary>
    /// Drawing the maze happens only when showing. Creatures and items appear only for a seer view,
    /// while vertical features follow show alone. Typing is off while the map is up.
    /// </summary>
    public void showMap(bool show, bool seerScroll = false)
    {
        keyboardController.active = !show && playingGame;
        if (show)
            mazeManager.drawMaze(currentMazeLevel);
        screen.showMapScreen(show);
        mazeManager.creatureManager.showCreaturesOnMap(currentMazeLevel, (show && seerScroll));
        mazeManager.showItemsOnFloor(currentMazeLevel, (show && seerScroll));
        vfManager.showVerticalFeaturesOnMap(currentMazeLevel, show);
    }


    /// <summary>
    /// hIndex must be 0 or 1, since the other group is found as 1 - hIndex. Stopping by name works
    /// here because heartbeat is always started by name.
    /// </summary>
    void startHeart(int hIndex)
    {
        StopCoroutine("heartbeat");
        heartIndex = hIndex;
        heartGroups[1 - hIndex].SetActive(false);
        heartGroups[hIndex].SetActive(true);
        heartsLarge[hIndex].SetActive(true);
        heartBase.SetActive(true);
        player.calcHeartDelay();
        StartCoroutine("heartbeat");
    }


    /// <summary>
    /// Restarts itself after each beat. For example, a heartDelay of 30 waits 30 × 0.017 = 0.51 s.
    /// Each beat flips the large heart and plays sound 1 when the heart grows and sound 0 when it
    /// shrinks.
    /// </summary>
    IEnumerator heartbeat()
    {
        yield return new WaitForSeconds(player.heartDelay * kJiffy);
        bool largeHeart = !heartsLarge[heartIndex].activeSelf;
        heartsLarge[heartIndex].SetActive(largeHeart);
        heartSounds[(largeHeart ? 1 : 0)].Play();
        StartCoroutine("heartbeat");
    }


    /// <summary>
    /// The left hand's name is drawn at column 0, and the right hand's name is right-aligned. For
    /// example, with a 40-character line, "TORCH" starts at column 35.
    /// </summary>
    void refreshStatusScreen()
    {
        screen.clearScreen(drawableScreenIndex.kStatusScreen);
        string leftItemName = kEmptyString;
        if (null != player.leftHand)
            leftItemName = player.leftHand.displayName();
        string rightItemName = kEmptyString;
        if (null != player.rightHand)
            rightItemName = player.rightHand.displayName();
        screen.drawString(drawableScreenIndex.kStatusScreen, leftItemName, IntVector2.zero(), true);
        screen.drawString(drawableScreenIndex.kStatusScreen, rightItemName, new IntVector2(statusScreenMaxChars - rightItemName.Length, 0), true);
        screen.applyChanges(drawableScreenIndex.kStatusScreen);
    }


    /// <summary>
    /// Ends only after the clip's full length, so a caller that yields on it waits for the sound to
    /// finish.
    /// </summary>
    public IEnumerator playSound(AudioSource audioPlayer)
    {
        audioPlayer.Play();
        yield return new WaitForSeconds(audioPlayer.clip.length);
    }

    IEnumerator generateCreatureTimer()
    {
        generateCreaturePopped = false;
        // Waits 300 seconds of scaled game time, so time spent paused does not count.
        yield return new WaitForSeconds(300);
        generateCreaturePopped = true;
    }


    IEnumerator scheduler()
    {
        // NOTE: this coroutine needs to pause somewhere, or it will never let anything else happen.

        if (!playingGame)
            yield return StartCoroutine("addDemoKeywordsToBuffer");

        // get the player commands from the keyboard buffer.
        currentSchedulerTask = StartCoroutine("getPlayerCommands");
        yield return currentSchedulerTask;
        // Each pass, the player's slow-timer damage is dissipated and the view is redrawn when the
        // lit torch reports a change, but the redraw is skipped while the player has fainted.
        if (player.heartSlowTimerPopped)
            yield return player.StartCoroutine("dissipateDamage");
        if ((null != player.litTorch) && player.litTorch.checkTorchTime() && !player.fainted)
            currentMaze.drawPlayersView(player, false, false, examineMode, null);

        if (generateCreaturePopped)
        {
            // Adds one creature and restarts the 300-second timer, which also clears the flag.
            mazeManager.creatureManager.createRandomCreature(currentMaze);
            StartCoroutine("generateCreatureTimer");
        }

        // find out if any of the creatures should do something.
        foreach (var creature in mazeManager.creatureManager.creatureLists[currentMazeLevel].creatures)
        {
            // Creatures act one at a time in list order, and each action finishes before the next
            // creature is checked.
            if (creature.actionTimerPopped)
            {
                currentSchedulerTask = creature.StartCoroutine("performAction");
                yield return currentSchedulerTask;
            }
        }

        // go back through the scheduler again.
        StartCoroutine("scheduler");
    }


    /// <summary>
    /// Executes every complete command in the keyboard buffer in turn, waiting for each to finish,
    /// and stops when processbuffer returns null.
    /// </summary>
    IEnumerator getPlayerCommands()
    {
        Keyword[] keywords;
        do
        {
            keywords = keyboardController.processbuffer();
            if (null != keywords)
            {
                executePlayerCommandTask = StartCoroutine(executeCommand(keywords));
                yield return executePlayerCommandTask;
            }
        }
        while (null != keywords);
        yield return null;
    }


    /// <summary>
    /// There are three kinds of command. Delegate commands report success and get the prompt or a
    /// bad-command message here. Coroutine commands are awaited and then get the prompt unless the
    /// player fainted. The remaining commands handle their own prompt, bad command or level change.
    /// </summary>
    IEnumerator executeCommand(Keyword[] keywords)
    {
        instantCommandWithResults command = null;
        playerCommandTask = null;
        // A command keyword not found in the parser's list gives -1, which matches no case, so
        // nothing runs.
        int cmdIndex = Array.IndexOf(keyboardController.parser.commands, keywords[(int)keywordIndex.kCommand]);
        switch (cmdIndex)
        {
            case (int)commandIndex.kAttack:
                playerCommandTask = StartCoroutine(commandAttack(keywords));
                break;
            case (int)commandIndex.kClimb:
                commandClimb(keywords);
                break;
            case (int)commandIndex.kDrop:
                command = commandDrop;
                break;
            case (int)commandIndex.kExamine:
                commandExamine();
                break;
            case (int)commandIndex.kGet:
                command = commandGet;
                break;
            case (int)commandIndex.kIncant:
                playerCommandTask = StartCoroutine(commandIncant(keywords));
                break;
            case (int)commandIndex.kLook:
                commandLook();
                break;
            case (int)commandIndex.kMove:
                playerCommandTask = StartCoroutine(commandMove(keywords));
                break;
            case (int)commandIndex.kPull:
                command = commandPull;
                break;
            case (int)commandIndex.kReveal:
                commandReveal(keywords);
                break;
            case (int)commandIndex.kStow:
                command = commandStow;
                break;
            case (int)commandIndex.kTurn:
                playerCommandTask = StartCoroutine(commandTurn(keywords));
                break;
            case (int)commandIndex.kUse:
                playerCommandTask = StartCoroutine(commandUse(keywords));
                break;
            case (int)commandIndex.kZload:
                commandZload();
                break;
            case (int)commandIndex.kZsave:
                commandZsave();
                break;
        }
        if (null != command)
        {
            if (command(keywords))
            {
                if (!player.fainted)
                    keyboardController.createPrompt(false);
            }
            else
            {
                keyboardController.badCommand();
            }
            yield return null;
        }
        else if (null != playerCommandTask)
        {
            yield return playerCommandTask;
            if (!player.fainted)
                keyboardController.createPrompt(false);
        }
    }


    /// <summary>
    /// Called only when the ring has charges left. When the decrement reaches 0, a new gold ring
    /// replaces the spent ring in the same hand and is returned. For example, 1 charge becomes 0
    /// and swaps the ring.
    /// </summary>
    Item useRingCharge(hand h, Ring ring)
    {
        if (0 == --ring.charges)
        {
            Destroy(ring.gameObject);
            var newRing = Instantiate(goldRingPrefab);
            var item = newRing.GetComponent<Item>();
            player.putItemInHand(h, item);
            refreshStatusScreen();
            return (item);
        }
        return (ring);
    }


    IEnumerator commandAttack(Keyword[] keywords)
    {
        // The hand is the position of the direction keyword within the command's own direction
        // list.
        var handIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        var item = player.getItemFromHand((hand)handIndex);
        if (null == item)
        {
            item = emptyHandItem;
            currentSoundTask = StartCoroutine(playSound(item.audioPlayer));
        }
        else
        {
            currentSoundTask = StartCoroutine(playSound(item.audioPlayer));
            // An unrevealed item that has an unrevealed prefab attacks with that prefab's
            // multipliers.
            if (!item.revealed && (null != item.unrevealedPrefab))
                item = item.unrevealedPrefab;
        }
        yield return currentSoundTask;
        // The multipliers are taken before any ring charge is used, so a ring's last charge still
        // strikes with the ring's own values.
        var offenseMultipliers = new IntVector2(item.offenseMultiplierMagical, item.offenseMultiplierPhysical);
        if ((item is Ring) && (((Ring)item).charges > 0))
            item = useRingCharge((hand)handIndex, (Ring)item);
        // For example, a power level of 200 with multipliers 32 and 96 gives 200 × 128 / 1024 =
        // 25.
        var playerDamage = player.powerLevel * (offenseMultipliers.x + offenseMultipliers.y) / 1024;    // NOTE: Orig code attacks creature, then takes damage. (takes less damage with toggles.)
        Creature creature = mazeManager.creatureManager.creatureAtPosition(player.mapPosition, currentMazeLevel);
        if (null != creature)
            yield return StartCoroutine(attackedCreature(creature, item, offenseMultipliers, playerDamage));
        // The player takes this damage after every attack, whether or not a creature was on the
        // square.
        yield return StartCoroutine(player.takeDamage(playerDamage));
    }

    IEnumerator attackedCreature(Creature creature, Item item, IntVector2 offenseMultipliers, int playerDamage)
    {
        // With no lit torch, or a torch whose adjective is DEAD, a hit also needs a 1-in-4 roll. A
        // ring always lands, whatever the roll.
        var success = attackHit(player.powerLevel, creature.powerLevel, creature.damage);
        if (success && ((null == player.litTorch) || (player.litTorch.adjective.name == "DEAD")))
            success = (0 == (currentMaze.randomizer.random() & 3));
        if (success || (item is Ring))
        {
            currentSoundTask = StartCoroutine(playSound(playerHitCreatureSound));
            yield return currentSoundTask;
            keyboardController.displayHit();
            creature.damage += attackDamage(player.powerLevel, offenseMultipliers, creature.defenseMultipliers); // NOTE: this is the orig code logic
            bool creatureDied = dropCreatureItemsIfDead(creature);
            if (creatureDied)
            {
                // Cuts the name at the first "(", so a copy named with a "(Clone)" suffix still
                // matches the base names below.
                int clonePos = creature.name.IndexOf('(');
                string creatureName = (-1 == clonePos ? creature.name : creature.name.Substring(0, clonePos));
                bool killedImage = "wizardsImage" == creatureName;
                bool killedWiz = "wizard" == creatureName;
                // Killing a creature adds an eighth of its power to the player's. For example, 800
                // adds 100.
                player.powerLevel += creature.powerLevel / 8;
                // Items were reparented to the maze just before, so destroying the creature's
                // GameObject does not take them with it.
                mazeManager.creatureManager.removeCreature(creature, currentMazeLevel);
                currentMaze.drawPlayersView(player, false, false, examineMode, null);
                currentSoundTask = StartCoroutine(playSound(playerKilledCreatureSound));
                yield return currentSoundTask;
                if (killedImage)
                {
                    yield return StartCoroutine(player.takeDamage(playerDamage));
                    yield return StartCoroutine("killedWizardsImage");
                }
                else if (killedWiz)
                {
                    killedWizard();
                }
            }
        }
    }


    /// <summary>
    /// Runs after the wizard's image dies. It stops the current level's activity, plays the fade,
    /// then puts the player on a random open square of the next level, clearing the backpack except
    /// for the lit torch. Setting climbing and stopping every coroutine ends the current scheduler,
    /// so the game resumes through the climb path of prepareMessageComplete.
    /// </summary>
    IEnumerator killedWizardsImage()
    {
        yield return new WaitForSeconds(0.5f);
        StopCoroutine("heartbeat");
        graphicsManager.StopAllCoroutines();
        graphicsManager.clearStatusAndBottomScreens(true);
        graphicsManager.destroyFaintTorch();
        player.StopAllCoroutines();
        mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
        heartBase.SetActive(false);
        examineMode = false;
        yield return StartCoroutine(graphicsManager.fadeWizard(wizardFadeType.kAfterWizardsImageDefeated));
        player.totalWeight = 200;
        currentMaze = mazeManager.mazeList[++currentMazeLevel];
        player.mazeLevel = currentMazeLevel;
        currentMaze.randomizer.spin(-1);
        do
        {
            // Repeats until the spot is not solid rock, where the player must not be placed.
            player.mapPosition = currentMaze.randomizer.randomMazePosition(32, 32);
        }
        while (currentMaze.getPositionValue(player.mapPosition) == Maze.kWallValue);
        // Iterates over a copy of the backpack because items are removed from it inside the loop.
        var dropItems = player.backpack.ToArray();
        foreach (Item item in dropItems)
        {
            if (item != player.litTorch)
            {
                player.backpack.Remove(item);
                Destroy(item.gameObject);
            }
        }
        player.StartCoroutine("heartSlowTimer");
        climbing = true;
        StopAllCoroutines();
    }


    /// <summary>
    /// Empties the world: creature items are dropped onto the floor, the floor items are then
    /// destroyed, and the player's backpack and hands are destroyed too. The special torch is then
    /// lit and parented to the player. wizardDead keeps all creatures inactive later and makes
    /// loading recreate this torch.
    /// </summary>
    void killedWizard()
    {
        mazeManager.creatureManager.makeAllCreaturesDropAllItems();
        mazeManager.destroyItemsOnFloor(true);
        foreach (Item item in player.backpack)
            Destroy(item.gameObject);
        player.backpack.Clear();
        if (null != player.leftHand)
        {
            Destroy(player.leftHand.gameObject);
            player.leftHand = null;
        }
        if (null != player.rightHand)
        {
            Destroy(player.rightHand.gameObject);
            player.rightHand = null;
        }
        refreshStatusScreen();
        mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
        wizardDead = true;
        var litObj = Instantiate(wizardDeadTorchPrefab, player.transform);
        player.litTorch = litObj.GetComponent<Torch>();
        currentMaze.drawPlayersView(player, false, false, false, null);

    }


    /// <summary>
    /// Subtracts the defender's damage from its power, then scales it against the attacker's. For
    /// example, attacker 100 against defender 50 with no damage gives 15 - 2 = 13, then 10, then
    /// 100, so a hit needs random() ≥ 27. Defender 400 gives -1, then -3, then -75, so a hit needs
    /// random() ≥ 202. attackerPower is a divisor and must not be zero.
    /// </summary>
    public bool attackHit(int attackerPower, int defenderPower, int defenderDamage)
    {
        var adjustedDefPower = defenderPower - defenderDamage;
        var ndx = 15 - 4 * adjustedDefPower / attackerPower;
        ndx = (ndx <= 0 ? -3 : ndx - 3);
        ndx *= (ndx < 0 ? 25 : 10);     // fudging to get orig code formula to fit our number set.
        var result = currentMaze.randomizer.random() + ndx - 127;   // fudging to get orig code formula to fit our number set.
        return (result >= 0);
    }


    /// <summary>
    /// Integer division happens at each step, so values are truncated between the steps. For
    /// example, power 100, attack multiplier 64 and defense multiplier 128 give 100 × 64 / 128 =
    /// 50, then 50 × 128 / 128 = 50.
    /// </summary>
    public int attackDamage(int attackerPower, IntVector2 attackMultipliers, IntVector2 defenseMultipliers) // NOTE: this is the orig code logic
    {
        var magicalDamage = attackerPower * attackMultipliers.x / 128 * defenseMultipliers.x / 128;
        var physicalDamage = attackerPower * attackMultipliers.y / 128 * defenseMultipliers.y / 128;
        return (magicalDamage + physicalDamage);
    }


    /// <summary>
    /// A creature is dead once its damage reaches its power. Each item goes onto the current maze's
    /// floor at the creature's square, but the creature's own item list is not emptied here.
    /// </summary>
    bool dropCreatureItemsIfDead(Creature creature)
    {
        if (creature.damage >= creature.powerLevel)
        {
            foreach (Item item in creature.items)
            {
                item.mapPosition = new IntVector2(creature.mapPosition);
                item.updatePosition();
                currentMaze.itemsOnFloor.Insert(0, item);
                item.transform.parent = currentMaze.transform;
            }
            return true;
        }
        return false;
    }


    void commandClimb(Keyword[] keywords)
    {
        bool climbed = false;
        var dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        if (dirIndex == (int)directionIndex.kUp)
        {
            if (vfManager.canClimbUp(currentMazeLevel, player.mapPosition))
            {
                // Climbing up lowers the level index, and climbing down raises it.
                currentMaze = mazeManager.mazeList[--currentMazeLevel];
                climbed = true;
            }
        }
        else if (vfManager.canClimbDown(currentMazeLevel, player.mapPosition))
        {
            currentMaze = mazeManager.mazeList[++currentMazeLevel];
            climbed = true;
        }
        if (climbed)
        {
            // Stops the scheduler and timers for the level change, then starts the heartbeat again
            // so it keeps going while the prepare message is shown. The creature spawn timer
            // starts again with the scheduler once the message is done.
            StopAllCoroutines();
            StartCoroutine("heartbeat");
            examineMode = false;
            mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);
            graphicsManager.StartCoroutine("displayPrepareMessage");
            player.mazeLevel = currentMazeLevel;
            climbing = true;
        }
        else
            keyboardController.badCommand();
    }


    bool commandDrop(Keyword[] keywords)
    {
        // A hand holding nothing returns false, which executeCommand reports as a bad command.
        var dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        var item = player.getItemFromHand((hand)dirIndex);
        if (null == item)
            return (false);
        player.putItemInHand((hand)dirIndex, null);
        item.mapPosition = new IntVector2(player.mapPosition);
        item.updatePosition();
        currentMaze.itemsOnFloor.Insert(0, item);
        item.transform.parent = currentMaze.transform;
        // Dropping takes the item's weight off the player, and commandGet adds it back on pickup.
        player.totalWeight -= item.weight;
        refreshStatusScreen();
        currentMaze.drawPlayersView(player, false, false, examineMode, null);
        return (true);
    }


    void commandExamine()
    {
        examineMode = true;
        currentMaze.drawPlayersView(player, false, false, true, null);
        keyboardController.createPrompt(false);
    }


    bool commandGet(Keyword[] keywords)
    {
        var dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        // With more than three keywords, the keyword after the direction is an adjective matched
        // against item.adjective. Otherwise the last keyword is matched against itemType.
        var typeOrAdjective = keywords[keywords.Length - 1];    // NOTE: If a command has an adjactive, it will always be specified first.
        var modifyingAdjective = (keywords.Length > 3 ? keywords[(int)keywordIndex.kDirection + 1] : null);
        var items = currentMaze.itemsAtPostion(player.mapPosition);
        // Fails when the chosen hand is full or nothing lies on the player's square. Otherwise the
        // first matching item in floor order is taken.
        if (((dirIndex == (int)hand.kLeft) && (null != player.leftHand)) ||
            ((dirIndex == (int)hand.kRight) && (null != player.rightHand)) ||
            (0 == items.Count))
            return (false);
        foreach (Item item in items)
        {
            var itemMatch = false;
            if (null == modifyingAdjective)
                itemMatch = (typeOrAdjective == item.itemType);
            else
                itemMatch = (modifyingAdjective == item.adjective);
            if (itemMatch)
            {
                item.showMapIcon(false);
                player.putItemInHand((hand)dirIndex, item);
                currentMaze.itemsOnFloor.Remove(item);
                player.totalWeight += item.weight;
                refreshStatusScreen();
                currentMaze.drawPlayersView(player, false, false, examineMode, null);
                return (true);
            }
        }
        return (false);
    }



    /// <summary>
    /// The left hand is checked first, then the right. The ring is used only if its incantation
    /// equals the spoken word. The ring is replaced by its incanted prefab, and a FINAL ring wins
    /// the game after half a second.
    /// </summary>
    IEnumerator commandIncant(Keyword[] keywords)
    {
        if (keywords.Length > 1)
        {
            var h = hand.kLeft;
            var item = player.getItemFromHand(hand.kLeft);
            if ((item == null) || !(item is Ring) || (keywords[(int)keywordIndex.kDirection] != ((Ring)item).incantation))
            {
                item = player.getItemFromHand(hand.kRight);
                if ((item != null) && (item is Ring) && (keywords[(int)keywordIndex.kDirection] == ((Ring)item).incantation))
                    h = hand.kRight;
                else
                    item = null;
            }
            if (item != null)
            {
                currentSoundTask = StartCoroutine(playSound(item.audioPlayer));
                yield return currentSoundTask;
                var incantedRingObj = Instantiate(((Ring)item).incantedPrefab);
                Destroy(item.gameObject);
                var ring = incantedRingObj.GetComponent<Ring>();
                player.putItemInHand(h, ring);
                refreshStatusScreen();
                if (ring.adjective.name == "FINAL")
                {
                    yield return new WaitForSeconds(0.5f);
                    gameOver(true);
                }
            }
            else
                yield return null;
        }
        else
            yield return null;
    }


    void commandLook()
    {
        examineMode = false;
        currentMaze.drawPlayersView(player, false, false, false, null);
        keyboardController.createPrompt(false);
    }


    IEnumerator commandMove(Keyword[] keywords)
    {
        turnDirection tDir = turnDirection.kLeft;
        mazeDirectionIndex mazeDir;
        int dirIndex; 
        // A bare MOVE goes the way the player faces. A direction moves relative to the facing
        // direction, and facingDirection itself is not changed.
        if (keywords.Length == 1)
        {
            mazeDir = player.facingDirection;
            dirIndex = (int)directionIndex.kLater;
        }
        else
        {
            dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
            // Any direction other than left or right turns around for the move.
            tDir = (dirIndex == (int)directionIndex.kLeft ? turnDirection.kLeft : (dirIndex == (int)directionIndex.kRight ? turnDirection.kRight : turnDirection.kAround));
            mazeDir = currentMaze.directionAfterTurn(player.facingDirection, tDir); ;
        }
        bool canMove = currentMaze.canMoveInDirection(player.mapPosition, mazeDir);
        // These directions draw an intermediate view, wait moveDelay, step if possible, and
        // redraw. A wall plays the hit sound without waiting for it.
        if (dirIndex > (int)directionIndex.kRight)
        {
            // jump movement.
            currentMaze.drawPlayersView(player, true, ((int)directionIndex.kForward == dirIndex), examineMode, null);
            yield return new WaitForSeconds(moveDelay);
            if (canMove)
            {
                player.mapPosition = currentMaze.stepPositionInDirection(player.mapPosition, mazeDir);
                player.updatePosition();
            }
            else
            {
                currentSoundTask = StartCoroutine(playSound(playerHitWallSound));
            }
            currentMaze.drawPlayersView(player, false, false, examineMode, null);
            yield return new WaitForSeconds(moveDelay);
            yield return player.StartCoroutine("takeMoveDamage");
        }
        else if (canMove)
        {
            player.mapPosition = currentMaze.stepPositionInDirection(player.mapPosition, mazeDir);
            player.updatePosition();
            // In examine mode the step redraws at once, with no turn animation and no move damage.
            if (examineMode)
            {
                currentMaze.drawPlayersView(player, false, false, true, null);
                yield return null;
            }
            else
            {
                yield return StartCoroutine(graphicsManager.turn(tDir));
                currentMaze.drawPlayersView(player, false, false, false, null);
                yield return player.StartCoroutine("takeMoveDamage");
            }
        }
        else
        {
            currentSoundTask = StartCoroutine(playSound(playerHitWallSound));
            yield return currentSoundTask;
            yield return player.StartCoroutine("takeMoveDamage");
        }
    }


    bool commandPull(Keyword[] keywords)
    {
        var dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        var typeOrAdjective = keywords[keywords.Length - 1];    // NOTE: If a command has an adjactive, it will always be specified first.
        var modifyingAdjective = (keywords.Length > 3 ? keywords[(int)keywordIndex.kDirection + 1] : null);
        // Fails when the chosen hand is full or the backpack is empty. The first backpack item
        // that matches is moved, and the loop returns right after removing it.
        if (((dirIndex == (int)hand.kLeft) && (null != player.leftHand)) ||
            ((dirIndex == (int)hand.kRight) && (null != player.rightHand)) || (0 == player.backpack.Count))
            return (false);
        foreach (Item item in player.backpack)
        {
            var itemMatch = false;
            if (null == modifyingAdjective)
                itemMatch = (typeOrAdjective == item.itemType);
            else
                itemMatch = (modifyingAdjective == item.adjective);
            if (itemMatch)
            {
                player.putItemInHand((hand)dirIndex, item);
                player.backpack.Remove(item);
                refreshStatusScreen();
                // Pulling the lit torch out of the backpack stops its burn timer and leaves the
                // player with no lit torch.
                if (player.litTorch == item)
                {
                    player.litTorch.StopAllCoroutines();
                    player.litTorch.torchBurnTimerPopped = false;
                    player.litTorch = null;
                }
                currentMaze.drawPlayersView(player, false, false, examineMode, null);
                return (true);
            }
        }
        return (false);
    }


    void commandReveal(Keyword[] keywords)
    {
        var dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        var item = player.getItemFromHand((hand)dirIndex);
        // The power level must be at least 25 times the item's required strength. For example, a
        // requirement of 8 needs 200. Whether or not the reveal succeeds, a prompt is shown and no
        // bad command is reported.
        if ((null != item) && ((item.revealStregthRequired * 25) <= player.powerLevel))
        {
            item.revealed = true;
            if (item is Torch)
                ((Torch)item).torchRevealed();
            refreshStatusScreen();
        }
        keyboardController.createPrompt(false);
    }


    bool commandStow(Keyword[] keywords)
    {
        var dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        var item = player.getItemFromHand((hand)dirIndex);
        if (null == item)
            return (false);
        player.putItemInHand((hand)dirIndex, null);
        // Weight is unchanged because a stowed item is still carried, and it goes to the front of
        // the backpack under backpackChild.
        player.backpack.Insert(0, item);
        item.transform.parent = player.backpackChild.transform;
        refreshStatusScreen();
        currentMaze.drawPlayersView(player, false, false, examineMode, null);
        return (true);
    }


    IEnumerator commandTurn(Keyword[] keywords)
    {
        var dirIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        // The direction's position in the list is cast straight to turnDirection, so the TURN
        // command's directions must be listed in the same order as that enum.
        var tDir = (turnDirection)dirIndex;
        player.facingDirection = currentMaze.directionAfterTurn(player.facingDirection, tDir);
        if (examineMode)
            yield return null;
        else
        {
            yield return StartCoroutine(graphicsManager.turn(tDir));
            currentMaze.drawPlayersView(player, false, false, false, null);
        }
    }


    /// <summary>
    /// Any torch already lit stops burning, and the new torch starts its burn timer and moves from
    /// the hand to the end of the backpack.
    /// </summary>
    void useTorch(hand h, Torch torch)
    {
        if (null != player.litTorch)
        {
            player.litTorch.StopAllCoroutines();
            player.litTorch.torchBurnTimerPopped = false;
        }
        player.litTorch = torch;
        player.litTorch.StartCoroutine("torchBurnTimer");
        player.putItemInHand(h, null);
        player.backpack.Add(torch);
        torch.transform.parent = player.backpackChild.transform;
        refreshStatusScreen();
        currentMaze.drawPlayersView(player, false, false, examineMode, null);
    }


    IEnumerator useFlask(hand h, Item flask)
    {
        Destroy(flask.gameObject);
        var emptyFlaskObj = Instantiate(emptyFlaskPrefab);
        player.putItemInHand(h, emptyFlaskObj.GetComponent<Item>());
        refreshStatusScreen();
        switch (flask.adjective.name)
        {
            case "ABYE":
                // ABYE deals 80% of the player's power, for example 400 damage at a power of 500.
                // HALE deals negative damage equal to the current damage. THEWS adds 1000 power.
                int playerDamage = (int)(0.8f * player.powerLevel);
                yield return StartCoroutine(player.takeDamage(playerDamage));
                break;
            case "HALE":
                yield return StartCoroutine(player.takeDamage(-player.damage));
                break;
            case "THEWS":
                player.powerLevel += 1000;
                yield return null;
                break;
        }
    }


    IEnumerator commandUse(Keyword[] keywords)
    {
        var handIndex = Array.IndexOf(keywords[(int)keywordIndex.kCommand].directions, keywords[(int)keywordIndex.kDirection]);
        var item = player.getItemFromHand((hand)handIndex);
        if (null != item)
        {
            switch (item.itemType.name)
            {
                case "TORCH":
                    useTorch((hand)handIndex, (Torch)item);
                    currentSoundTask = StartCoroutine(playSound(item.audioPlayer));
                    yield return currentSoundTask;
                    break;
                case "FLASK":
                    // Only a flask whose adjective is not "EMPTY" has an effect, and using it
                    // leaves an empty flask in the same hand.
                    if (kEmptyString != item.adjective.name)
                    {
                        currentSoundTask = StartCoroutine(playSound(item.audioPlayer));
                        yield return currentSoundTask;
                        yield return useFlask((hand)handIndex, item);
                    }
                    break;
                case "SCROLL":
                    if (item.revealed)
                    {
                        currentSoundTask = StartCoroutine(playSound(item.audioPlayer));
                        yield return currentSoundTask;
                        // A revealed scroll opens the map. A SEER scroll also shows creatures and
                        // items on it.
                        showMap(true, ("SEER" == item.adjective.name));
                    }
                    break;
            }
        }
        yield return null;
    }



    void commandZload()
    {
        // Each save name gets its own PlayerPrefs key. With no save stored, only a new prompt is
        // shown.
        string jsonString = PlayerPrefs.GetString("saveGame" + saveGameName, string.Empty);
        if (string.Empty == jsonString)
            keyboardController.createPrompt(false);
        else
        {
            // Stops the running game without the end animation before the saved state replaces it.
            // Load order matters: mazes first, then creatures, which need mazeList, then this
            // controller, which needs the loaded maze.
            gameOver(false, false);
            var saveData = JsonUtility.FromJson<GameSaveData>(jsonString);
            mazeManager.loadFromSaveData(saveData.mazeManager);
            mazeManager.creatureManager.loadFromSaveData(saveData.creatureManager, mazeManager.mazeList);
            loadFromSaveData(saveData.gameController);
        }
    }


    void commandZsave()
    {
        var saveData = generateGameSaveData();
        var jsonString = JsonUtility.ToJson(saveData);
        PlayerPrefs.SetString("saveGame" + saveGameName, jsonString);
        keyboardController.createPrompt(false);
    }


    public GameSaveData generateGameSaveData()
    {
        var saveData = new GameSaveData();
        saveData.mazeManager = mazeManager.generateSaveData();
        saveData.creatureManager = mazeManager.creatureManager.generateSaveData();
        saveData.gameController = generateSaveData();
        return (saveData);
    }


    public GameControllerSaveData generateSaveData()
    {
        var saveData = new GameControllerSaveData();
        saveData.heartIndex = heartIndex;
        saveData.currentScreenType = currentScreenType;
        saveData.currentMazeLevel = currentMazeLevel;
        saveData.wizardDead = wizardDead;
        saveData.player = player.generateSaveData();
        return (saveData);
    }


    public void loadFromSaveData(GameControllerSaveData saveData)
    {
        currentScreenType = saveData.currentScreenType;
        screen.changeToScreen(currentScreenType);
        currentMazeLevel = saveData.currentMazeLevel;
        currentMaze = mazeManager.mazeList[currentMazeLevel];
        wizardDead = saveData.wizardDead;
        Destroy(player.gameObject);
        // The player is always rebuilt from the loaded-player prefab, and its saved state is then
        // applied.
        var playerGO = Instantiate(playerPrefabs[(int)playertype.kLoadedPlayer]);
        player = playerGO.GetComponent<Player>();
        player.gameController = this;
        player.loadFromSaveData(saveData.player);
        if (wizardDead)
        {
            var litObj = Instantiate(wizardDeadTorchPrefab, player.transform);
            player.litTorch = litObj.GetComponent<Torch>();
        }
        startHeart(saveData.heartIndex);
        player.StartCoroutine("heartSlowTimer");
        refreshStatusScreen();
        currentMaze.drawPlayersView(player, false, false, false, null);
        keyboardController.createPrompt(true);
        keyboardController.active = true;
        // overrideInactive false keeps creatures that were saved inactive still inactive. With the
        // wizard dead, every creature stays inactive.
        mazeManager.creatureManager.activateCreaturesOnLevel((wizardDead ? -1 : currentMazeLevel), false);
        StartCoroutine("generateCreatureTimer");
        StartCoroutine("scheduler");
    }


    /// <summary>
    /// Stops the loop, timers and player coroutines, deactivates every creature and disables
    /// typing. playingGame stays true until the end animation finishes, or stays unchanged when
    /// runAnimation is false.
    /// </summary>
    public void gameOver(bool won, bool runAnimation = true)
    {
        StopAllCoroutines();
        graphicsManager.StopAllCoroutines();
        player.StopAllCoroutines();
        graphicsManager.StopAllCoroutines();
        mazeManager.creatureManager.activateCreaturesOnLevel(-1, true);       // deactivate all the creatures.
        StopCoroutine("generateCreatureTimer");
        heartBase.SetActive(false);
        keyboardController.active = false;
        graphicsManager.clearStatusAndBottomScreens(true);
        graphicsManager.destroyFaintTorch();
        examineMode = false;
        if (runAnimation)
            StartCoroutine(endGameAnimation(won));
    }


    public IEnumerator endGameAnimation(bool won)
    {
        yield return StartCoroutine(graphicsManager.fadeWizard(won ? wizardFadeType.kAfterWinning : wizardFadeType.kOnPlayerDeath));
        playingGame = false;
    }
}
