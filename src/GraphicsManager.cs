/*
 * Draws the game's display regions through the shared Screen: the dungeon view room by room, with
 * distance scaling and torch-based fading, the examine listing, the turning animation and the
 * timed wizard fade sequences with sound. Animations run as coroutines. The before-game and
 * image-defeated sequences end by calling gameController.prepareMessageComplete after a pause.
 * wizFadeCoroutine and turnCoroutine record running animations so displayPrepareMessage can stop
 * them. faintTorch holds a temporary torch that faintFade, faintRecovery and destroyFaintTorch
 * share. Awake must run before drawDungeon because it builds the scale tables that drawDungeon
 * indexes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GraphicsManager : MonoBehaviour {
    private const string kPrepareString = "PREPARE!";
    private const string kExamineTitleString = "IN THIS ROOM";
    private const string kExamineCreatureString = "!CREATURE!";
    private const string kExamineSeparatorString = "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!"; 
    private const string kExamineBackpackString = "BACKPACK";
    /// <summary>
    /// Drawing scale per room distance: index 0 is the room nearest the player, and drawDungeon
    /// reads one entry per room.
    /// </summary>
    private List<float> normalScales;
    private List<float> movingScales;

    public GameController gameController;
    public Screen screen;

    public VectorListArray[] creatureVLAs;
    public VectorListArray[] dungeonVLAs;

    // turn
    public float turnDelay;
    public int turnDelta;
    public int turnOffsetX;
    public int turnTopLineY;
    public int turnBottomLineY;

    public string copyright;
    public string[] wizMessage1;
    public string[] wizMessage2;
    public string[] wizMessage3;
    public string[] wizMessage4;

    public float wizFadeDealy;
    public float wizMessageDelay;
    public AudioClip wizFadeInSound;
    public AudioClip wizFadeCrashSound;
    private Coroutine wizFadeCoroutine;
    private Coroutine turnCoroutine;
    private AudioSource audioPlayer;
    private Torch faintTorch;

    void Awake() {
        audioPlayer = GetComponent<AudioSource>();
        createScaleLists();
    }

    /// <summary>
    /// Builds two geometric tables of ten entries, each entry 0.633 times the one before: normal
    /// runs 200, 126.6, 80.14 and so on, and moving runs 256, 162.05 and so on. drawDungeon
    /// therefore handles at most ten rooms.
    /// </summary>
    private void createScaleLists() {
        normalScales = new List<float>();
        movingScales = new List<float>();

        float normalScale = 200f;
        float movingScale = 256f;

        for (int i = 0; i < 10; i++) {
            normalScales.Add(normalScale);
            movingScales.Add(movingScale);
            normalScale *= 0.633f;
            movingScale *= 0.633f;
        }
        // The eleventh entry lets drawDungeon read movingScales[index + 1] for the tenth room
        // while moving backwards.
        movingScales.Add(movingScale); // add one more element
    }

    /// <summary>
    /// Copies the lit torch as a faint torch and keeps it in faintTorch for faintRecovery. It then
    /// redraws the view every 0.75 s, lowering both light values by one each step. The loop runs
    /// lightPhysical + 8 times: with lightPhysical 5, t goes 5 to -7, which is 13 redraws, and the
    /// torch ends at -8. Without a lit torch it still redraws 8 times with a null override.
    /// </summary>
    public IEnumerator faintFade(Player player) {
        clearBottomScreen();
        faintTorch = (null == player.litTorch) ? null : player.litTorch.createFaintTorch();
        int torchLight = (null == faintTorch) ? 0 : faintTorch.lightPhysical;

        for (int t = torchLight; t > -8; t--) {
            if (null != faintTorch) {
                faintTorch.lightPhysical--;
                faintTorch.lightMagical--;
            }
            gameController.currentMaze.drawPlayersView(player, examineMode:gameController.examineMode, torchOverride: faintTorch);

            yield return new WaitForSeconds(0.75f);
        }
    }

    /// <summary>
    /// Counts torchLight + 8 steps up from -8 and raises the stored faintTorch by one per step.
    /// With lightPhysical 5 that is 13 steps, returning a torch that faintFade left at -8 back to
    /// 5. The torch created here only sets the step count and is destroyed at the end, along with
    /// faintTorch.
    /// </summary>
    public IEnumerator faintRecovery(Player player) {
        Torch torch = (null == player.litTorch) ? null : player.litTorch.createFaintTorch();
        int torchLight = (null == torch) ? 0 : torch.lightPhysical;

        for (int t = -8; t < torchLight; t++) {
            if (null != faintTorch) {
                faintTorch.lightPhysical++;
                faintTorch.lightMagical++;
            }
            gameController.currentMaze.drawPlayersView(player, examineMode: gameController.examineMode, torchOverride: faintTorch);
            yield return new WaitForSeconds(0.75f);
        }

        if (null != torch) {
            Destroy(torch.gameObject);
        }
        destroyFaintTorch();
    }

    /// <summary>
    /// Nulling the field makes a second call do nothing.
    /// </summary>
    public void destroyFaintTorch() {
        if (null != faintTorch) {
            Destroy(faintTorch.gameObject);
            faintTorch = null;
        }
    }

    /// <summary>
    /// Left sweeps a vertical line rightward from turnOffsetX by +turnDelta. Right sweeps leftward
    /// from width - turnOffsetX by -turnDelta, and around does the same twice. The started
    /// coroutine is stored in turnCoroutine so displayPrepareMessage can stop it.
    /// </summary>
    public IEnumerator turn(turnDirection tDir) {
        IntRect screenFrame = screen.screenFrame(drawableScreenIndex.kTopScreen);

        switch (tDir) {
            case turnDirection.kLeft: {
                    yield return turnCoroutine = StartCoroutine(drawTurn(turnOffsetX, screenFrame.width - turnOffsetX, turnDelta));
                }
                break;

            case turnDirection.kRight: {
                    yield return turnCoroutine = StartCoroutine(drawTurn(screenFrame.width - turnOffsetX, turnOffsetX, -turnDelta));
                }
                break;

            case turnDirection.kAround: {
                    yield return turnCoroutine = StartCoroutine(drawTurn(screenFrame.width - turnOffsetX, turnOffsetX, -turnDelta, 2));
                }
                break;
        }
    }

    /// <summary>
    /// Redraws the horizontal turn lines plus one vertical line at x every turnDelay seconds. Only
    /// zero and the larger of the two bounds stop the sweep. With startX 20, endX 236 and delta 8,
    /// x runs 20, 28 … 236 and stops at 244. A negative delta keeps stepping down to the last x
    /// that is 0 or more.
    /// </summary>
    private IEnumerator drawTurn(int startX, int endX, int delta, int numTimes = 1) {
        // The fade is computed once at distance 0, so light changes during the animation don't
        // alter it.
        int fadeFactor = calcFadeFactor(gameController.player.litTorch, 0, false);
        for (int t = 0; t < numTimes; t++) {
            int maxX = Mathf.Max(startX, endX);
            for (int x = startX; x >= 0 && x <= maxX; x += delta) {
                screen.clearScreen(drawableScreenIndex.kTopScreen);
                screen.drawVectorListArray(dungeonVLAs[(int)dungeonTypeIndex.kTurnHorizontalLines], 127f, fadeFactor); // 127 = 0x7F
                screen.plotLine(new Vector2(x, turnTopLineY), new Vector2(x, turnBottomLineY), fadeFactor);
                screen.applyChanges(drawableScreenIndex.kTopScreen);
                yield return new WaitForSeconds(turnDelay);
            }
        }
    }

    /// <summary>
    /// Stops current audio, then starts the chosen sequence by method name and waits for it. The
    /// string must match the method name exactly, so renaming a sequence method means changing the
    /// string too.
    /// </summary>
    public IEnumerator fadeWizard(wizardFadeType wizFadeType) {
        audioPlayer.Stop();
        switch (wizFadeType) {
            case wizardFadeType.kBeforeGame:
                yield return StartCoroutine("wizFadeBeforeGame");
                break;
            case wizardFadeType.kAfterWizardsImageDefeated:
                yield return StartCoroutine("wizFadeAfterWizardsImageDefeated");
                break;
            case wizardFadeType.kOnPlayerDeath:
                yield return StartCoroutine("wizFadeOnPlayerDeath");
                break;
            case wizardFadeType.kAfterWinning:
                yield return StartCoroutine("wizFadeAfterWinning");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Volume is reset to 1 because wizFader leaves it at a fade level. Waiting the clip's length
    /// lets callers that yield on this resume only after the crash ends.
    /// </summary>
    private IEnumerator playWizFadeCrashSound() {
        audioPlayer.Stop();
        audioPlayer.volume = 1f;
        audioPlayer.clip = wizFadeCrashSound;
        audioPlayer.Play();
        yield return new WaitForSeconds(wizFadeCrashSound.length);
    }

    /// <summary>
    /// Each string gets its own row, starting at column 0 of row 1.
    /// </summary>
    private void displayWizMessage(string[] wizMessage) {
        IntVector2 cursorPos = new IntVector2(0, 1);
        screen.clearScreen(drawableScreenIndex.kBottomScreen);
        foreach (string str in wizMessage) {
            screen.drawString(drawableScreenIndex.kBottomScreen, str, cursorPos);
            cursorPos.x = 0;
            cursorPos.y++;
        }
        screen.applyChanges(drawableScreenIndex.kBottomScreen);
    }

    public void clearStatusAndBottomScreens(bool displayCopyright = false) {
        screen.clearScreen(drawableScreenIndex.kStatusScreen);
        if (displayCopyright) {
            screen.drawString(drawableScreenIndex.kStatusScreen, copyright, IntVector2.zero(), inverse: true);
        }
        screen.applyChanges(drawableScreenIndex.kStatusScreen);
        clearBottomScreen();
    }

    private void clearBottomScreen() {
        screen.clearScreen(drawableScreenIndex.kBottomScreen);
        screen.applyChanges(drawableScreenIndex.kBottomScreen);
    }

    /// <summary>
    /// Fades the wizard in, crashes, shows the first message, crashes again, fades the wizard out
    /// and then hands over to the PREPARE! screen.
    /// </summary>
    private IEnumerator wizFadeBeforeGame() {
        clearStatusAndBottomScreens(true);
        wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard]));
        yield return wizFadeCoroutine;
        yield return StartCoroutine("playWizFadeCrashSound");

        // display wizard message
        wizFadeCoroutine = null;
        displayWizMessage(wizMessage1);
        yield return new WaitForSeconds(wizMessageDelay);

        // crash sound
        clearBottomScreen();
        yield return StartCoroutine("playWizFadeCrashSound");

        // re-fade wizard
        wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard], false));
        yield return wizFadeCoroutine;
        wizFadeCoroutine = null;

        // draw PREPARE! message
        clearStatusAndBottomScreens(true);
        // This is not yielded, so this coroutine ends while displayPrepareMessage goes on to call
        // prepareMessageComplete.
        StartCoroutine("displayPrepareMessage");
    }

    private IEnumerator wizFadeAfterWizardsImageDefeated() {
        wizFadeCoroutine = null;
        clearStatusAndBottomScreens();
        screen.clearScreen(drawableScreenIndex.kTopScreen);
        // Fade factor 0 draws the wizard at full brightness immediately, with no fade in.
        screen.drawVectorListArray(creatureVLAs[(int)creatureTypeIndex.kWizard], 127f, 0);
        screen.applyChanges();
        yield return StartCoroutine("playWizFadeCrashSound");

        // display wizard message
        displayWizMessage(wizMessage2);
        yield return new WaitForSeconds(wizMessageDelay);
        // Two waits hold this message for twice wizMessageDelay.
        yield return new WaitForSeconds(wizMessageDelay);

        // crash sound
        clearBottomScreen();
        yield return StartCoroutine("playWizFadeCrashSound");

        // re-fade wizard
        wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard], false));
        yield return wizFadeCoroutine;
        wizFadeCoroutine = null;

        // This is not yielded, so this sequence finishes while the follow-up waits 0.25 s and then
        // notifies gameController.
        StartCoroutine("endWizFadeAfterWizardsImageDefeated");
    }

    private IEnumerator endWizFadeAfterWizardsImageDefeated() {
        yield return new WaitForSeconds(0.25f);
        gameController.prepareMessageComplete();
    }

    /// <summary>
    /// Ends with the third message left on screen, and nothing here calls back to gameController.
    /// </summary>
    private IEnumerator wizFadeOnPlayerDeath() {
        clearStatusAndBottomScreens();
        wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizard]));
        yield return wizFadeCoroutine;
        wizFadeCoroutine = null;

        // crash sound
        yield return StartCoroutine("playWizFadeCrashSound");

        // display wizard message
        displayWizMessage(wizMessage3);
    }

    /// <summary>
    /// Uses the starred wizard image and ends with the fourth message shown, with no callback.
    /// </summary>
    private IEnumerator wizFadeAfterWinning() {
        clearStatusAndBottomScreens();
        wizFadeCoroutine = StartCoroutine(wizFader(creatureVLAs[(int)creatureTypeIndex.kWizardWithStars]));
        yield return wizFadeCoroutine;
        wizFadeCoroutine = null;

        // crash sound
        yield return StartCoroutine("playWizFadeCrashSound");

        // display wizard message
        displayWizMessage(wizMessage4);
    }

    /// <summary>
    /// Steps the fade factor by 2 between 32 and 0, which gives 17 frames either way. Each frame it
    /// redraws the image, sets volume to (32 - f) / 32 and restarts the clip. At f = 32 the volume
    /// is 0, at 16 it is 0.5 and at 0 it is 1, so the sound swells as the image appears. The clip
    /// is stopped at the end.
    /// </summary>
    private IEnumerator wizFader(VectorListArray wizVLA, bool fadeIn = true) {
        audioPlayer.clip = wizFadeInSound;
        int initFadeFactor = fadeIn ? 32 : 0;
        int fadeStep = fadeIn ? -2 : 2;

        for (int fadeFactor = initFadeFactor; fadeFactor >= 0 && fadeFactor <= 32; fadeFactor += fadeStep) {
            screen.clearScreen(drawableScreenIndex.kTopScreen);
            screen.drawVectorListArray(wizVLA, 127f, fadeFactor);
            screen.applyChanges();

            audioPlayer.volume = (32 - fadeFactor) / 32f;
            audioPlayer.Play();
            yield return new WaitForSeconds(wizFadeDealy);
        }
        audioPlayer.Stop();
    }

    /// <summary>
    /// Stops any running wizard fade, turn animation and crash sound, so it can interrupt the other
    /// sequences. It then shows PREPARE! at column 12, row 9, waits wizMessageDelay and tells
    /// gameController.
    /// </summary>
    private IEnumerator displayPrepareMessage() {
        if (null != wizFadeCoroutine) {
            StopCoroutine(wizFadeCoroutine);
            wizFadeCoroutine = null;
        }
        if (null != turnCoroutine) {
            StopCoroutine(turnCoroutine);
        }
        StopCoroutine("playWizFadeCrashSound");
        StopCoroutine("wizFader");
        audioPlayer.Stop();

        clearBottomScreen();
        screen.clearScreen(drawableScreenIndex.kTopScreen);
        screen.drawString(drawableScreenIndex.kTopScreen, kPrepareString, new IntVector2(12, 9));
        screen.applyChanges(drawableScreenIndex.kTopScreen);

        yield return new WaitForSeconds(wizMessageDelay);

        gameController.prepareMessageComplete();
    }

    ///
    /// draw screens
    ///

    private int calcFadeFactor(Torch litTorch, int range, bool magicFlag = false) {
        // Computes 7 + range - light, using magical light (x) or physical light (y), and maps it
        // to 0 when 0 or less, 255 when 7 or more, and 1 << (n - 1) otherwise (1, 2, 4 … 32). For
        // example, range 2 and light 4 give 5, which returns 16. With no torch the result is 255.
        // Lower results are brighter, as wizFader's use of 0 for full volume shows.
        int torchLight = 7;
        if (null != litTorch) {
            IntVector2 torchLightVals = litTorch.calcTorchlight();
            torchLight = 7 + range - (magicFlag ? torchLightVals.x : torchLightVals.y);
        }

        if (torchLight <= 0) {
            return 0;
        } else if (torchLight >= 7) {
            return 255;
        } else {
            return 1 << (torchLight - 1);
        }
    }

    /// <summary>
    /// Without a lit torch the top screen is cleared and left blank. Otherwise each room, in list
    /// order, uses its index as both the scale slot and the fade range, so farther rooms draw
    /// smaller and dimmer.
    /// </summary>
    public void drawDungeon(List<Room> rooms, Torch litTorch, bool isMoving, bool movingBackwards) {
        screen.clearScreen(drawableScreenIndex.kTopScreen);
        if (null != litTorch) {

            int fadeFactor;
            int index = 0;

            foreach (Room room in rooms) {
                // get scale
                float scale = isMoving ? movingScales[index + (movingBackwards ? 1 : 0)] : normalScales[index];

                // draw each dungeon feature in this room
                foreach (dungeonTypeIndex dtIndex in room.roomFeatures) { 
                    // Feature types from kPeekingMagicCreatureLeft up to but not including
                    // kTurnHorizontalLines are lit by the torch's magical light.
                    bool magical = dtIndex >= dungeonTypeIndex.kPeekingMagicCreatureLeft && dtIndex < dungeonTypeIndex.kTurnHorizontalLines;
                    fadeFactor = calcFadeFactor(litTorch, index, magical);
                    screen.drawVectorListArray(dungeonVLAs[(int)dtIndex], scale, fadeFactor);
                }

                // draw vertical features
                if (null != room.verticalFeatureVLAs) {
                    // Vertical features and items use physical light at this room's distance.
                    fadeFactor = calcFadeFactor(litTorch, index);
                    foreach (VectorListArray vertFeatureVLA in room.verticalFeatureVLAs) {
                        screen.drawVectorListArray(vertFeatureVLA, scale, fadeFactor);
                    }
                }

                // draw items
                fadeFactor = calcFadeFactor(litTorch, index);
                foreach (Item item in room.items) {
                    screen.drawVectorListArray(item.vla, scale, fadeFactor);
                }

                // draw creature
                if (null != room.creature) {
                    // Creatures with any magical attack strength are lit by the torch's magical
                    // light instead.
                    bool magical = (room.creature.attackStrengthMagical > 0);
                    fadeFactor = calcFadeFactor(litTorch, index, magical);
                    screen.drawVectorListArray(room.creature.vla, scale, fadeFactor);
                }
                index++;
            }
        }
        screen.applyChanges(drawableScreenIndex.kTopScreen);
    }

    /// <summary>
    /// Lays out a centred title, an optional creature line and room items two per row, with the
    /// left slot at column 0 and the right at middleScreen. A separator and a centred BACKPACK
    /// heading follow, then backpack items in the same two-column flow. Centring uses
    /// (statusScreenMaxChars - length) / 2: for 32 chars and a 12-char title, column 10.
    /// </summary>
    public void drawExamineScreen(Room room, Player player) {
        screen.clearScreen(drawableScreenIndex.kTopScreen);

        int yPos = 0;
        int xPos = (gameController.statusScreenMaxChars - kExamineTitleString.Length) / 2;
        screen.drawString(drawableScreenIndex.kTopScreen, kExamineTitleString, new IntVector2(xPos, yPos++));

        if (null != room.creature) {
            xPos = (gameController.statusScreenMaxChars - kExamineCreatureString.Length) / 2;
            screen.drawString(drawableScreenIndex.kTopScreen, kExamineCreatureString, new IntVector2(xPos, yPos++));
        }

        int middleScreen = gameController.statusScreenMaxChars / 2;
        bool onSecondLine = false;
        foreach (Item item in room.items) {
            screen.drawString(drawableScreenIndex.kTopScreen, item.displayName(), new IntVector2(onSecondLine ? middleScreen : 0, yPos));
            yPos = onSecondLine ? yPos + 1 : yPos;
            onSecondLine = !onSecondLine;
        }
        // After an odd item count the last row is half full, so yPos moves on. For example, with 3
        // items the third sits left on row r+1 and the separator goes on row r+2.
        yPos = onSecondLine ? yPos + 1 : yPos;

        screen.drawString(drawableScreenIndex.kTopScreen, kExamineSeparatorString, new IntVector2(0, yPos++));

        xPos = (gameController.statusScreenMaxChars - kExamineBackpackString.Length) / 2;
        screen.drawString(drawableScreenIndex.kTopScreen, kExamineBackpackString, new IntVector2(xPos, yPos++));

        onSecondLine = false;
        // The lit torch is shown only if it is in the backpack. It takes the left slot in inverse,
        // and the loop below skips it so it isn't listed twice.
        if (null != player.litTorch && player.backpack.Contains(player.litTorch)) {
            screen.drawString(drawableScreenIndex.kTopScreen, player.litTorch.displayName(), new IntVector2(0, yPos), inverse: true); // always starts on left
            onSecondLine = true; // causes next item (or blank space) to be on right
        }

        foreach (Item item in player.backpack) {
            if (player.litTorch != item) {
                screen.drawString(drawableScreenIndex.kTopScreen, item.displayName(), new IntVector2(onSecondLine ? middleScreen : 0, yPos));
                yPos = onSecondLine ? yPos + 1 : yPos;
                onSecondLine = !onSecondLine;
            }
        }
        screen.applyChanges(drawableScreenIndex.kTopScreen);
    }
}
