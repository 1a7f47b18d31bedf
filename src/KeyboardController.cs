using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

public class KeyboardController : MonoBehaviour {
    /// <summary>
    /// Key events arrive in OnGUI and are queued in buffer as one-character strings.
    /// </summary>
    public bool active; // if false, send all key evens to gameController instead.
    public const string kEnterString = "v";
    public const string kBackspaceString = "<";
    public const string kPromptString = ". ";
    public const string kCursorString = "_";
    public const string kBadCommandSuffix = " ???";
    public const string kHitCreatureSuffix = " !!!";
    public const int kCharWidth = 8; // width of each character we're drawing (eg 36x8)
    public const int kCharHeight = 8; // height of each character we're drawing (eg 36x8)
    /// <summary>
    /// Reaching this length is treated as pressing enter.
    /// </summary>
    public const int kMaxCommandLineLength = 31; // number of chars (eg 36x8) each command entry is allowed - one less than actual no.

    public GameController gameController;
    public Parser parser;

    private Screen screen;
    private IntVector2 screenSize;
    private IntVector2 cursorPos;
    private int promptLine;
    private List<KeyCode> downKeys;
    private string buffer;
    private string commandLine;

    void Start() {
        screen = gameController.screen;
        IntRect bottomScreenFrame = screen.screenFrame(drawableScreenIndex.kBottomScreen);
        screenSize = new IntVector2(bottomScreenFrame.width / kCharWidth, bottomScreenFrame.height / kCharHeight);
        cursorPos = IntVector2.zero();
        downKeys = new List<KeyCode>();
        clearBuffer();
    }

    public void clearBuffer() {
        buffer = string.Empty;
        commandLine = string.Empty;
    }

    public void addStringToBuffer(string s) {
        buffer += s;
    }

    // convert the event into a string. The only special cases are return and backspace.

    private string convertKeyEventToString(KeyCode keyCode) {
        // Only letters, enter and backspace are mapped; every other key becomes a space.
        string s = " ";

        // The KeyCode values A..Z give the capital letter from ToString.
        if (keyCode >= KeyCode.A && keyCode <= KeyCode.Z) {
            s = keyCode.ToString();
        } else {
            s = (keyCode == KeyCode.Return || keyCode == KeyCode.KeypadEnter) ? kEnterString : 
                (keyCode == KeyCode.Backspace) ? kBackspaceString : 
                s;
        }
        return s;
    }

    // processes the key buffer until it find kEnterString, for return pressed, leaving the rest of the buffer for later processing.
    public Keyword[] processbuffer () {
        Keyword[] gameCommands = null;

        do  {
            bool foundEnterKeyword = false;

            // process each char in the buffer - hanle delete and return, otherwise displyay the char
            while (!foundEnterKeyword && buffer.Length > 0) {
                string nextChar = buffer.Substring(0, 1);
                buffer = buffer.Substring(1);
                if (kBackspaceString == nextChar) {
                    processBackspace();
                } else if (kEnterString == nextChar) {
                    foundEnterKeyword = true;
                } else {
                    displayChar(nextChar[0]);
                    commandLine += nextChar;
                    foundEnterKeyword = (commandLine.Length >= kMaxCommandLineLength);
                }
            }

            if (!foundEnterKeyword) {
                screen.applyChanges(drawableScreenIndex.kBottomScreen);
                // Partial input stays in commandLine, so the next call resumes the same line.
                return null;
            }

            // blank out cursor on just before processing command line
            screen.drawCharacter(drawableScreenIndex.kBottomScreen, ' ', cursorPos);
            // we're leaving the rest of the buffer unprocessed in the buffer for processing later - we'll return to it.
            // process command line. If we don't have a valid command, just go round again.
            gameCommands = processCommandLine();
        } while (null == gameCommands);

        screen.applyChanges(drawableScreenIndex.kBottomScreen);
        return gameCommands;
    }

    private IntVector2 calcCursorPositionForward() {
        IntVector2 newCursorPos = new IntVector2(cursorPos.x + 1, cursorPos.y);
        if (newCursorPos.x >= screenSize.x) {
            newCursorPos.x = 0;
            newCursorPos.y++;
        }
        return newCursorPos;
    }

    private void displayChar(char c) {
        // print the char with the cursor position and move on
        screen.drawCharacter(drawableScreenIndex.kBottomScreen, c, cursorPos);
        cursorPos = calcCursorPositionForward();
        screen.drawString(drawableScreenIndex.kBottomScreen, kCursorString, cursorPos);
        
        // check for scroll only after advancing
        scrollUpIfNecessary(false);
    }

    /// <summary>
    /// Wrapping back moves to the end of the previous row; on the prompt row the cursor cannot move
    /// into the prompt.
    /// </summary>
    private IntVector2 calcCursorPositionBack() {
        IntVector2 newCursorPos = new IntVector2(cursorPos.x - 1, cursorPos.y);
        if (newCursorPos.x < 0) {
            newCursorPos.x = screenSize.x - 1;
            newCursorPos.y--;
        } else if (newCursorPos.x < kPromptString.Length && promptLine == newCursorPos.y) { // don't let them delete the prompt!
            newCursorPos.x = kPromptString.Length;
        }

        return newCursorPos;
    }

    private void processBackspace() {
        // delete the cursor position, move one back and delete its char
        IntVector2 newCursorPos = calcCursorPositionBack();
        // Only the x coordinate is compared, so a backspace that cannot move, such as at the
        // prompt, changes nothing.
        if (newCursorPos.x != cursorPos.x) {
            screen.drawCharacter(drawableScreenIndex.kBottomScreen, ' ', cursorPos);
            cursorPos = newCursorPos;
            screen.drawString(drawableScreenIndex.kBottomScreen, kCursorString, cursorPos);
            commandLine = commandLine.Remove(commandLine.Length - 1);
        }
    }

    private Keyword[] processCommandLine() { 
        // Runs of whitespace collapse to one space so the split never yields empty words inside
        // the line; an empty line gives one empty word.
        string[] cmdWords = Regex.Replace(commandLine, @"\s+", " ").Trim().Split(' ');
        commandLine = string.Empty;
        if (0 == cmdWords[0].Length) {
            createPrompt();
        } else {
            Keyword[] parsedCmds = parser.parseWordsIntoKeywords(cmdWords);
            if (parsedCmds.Length > 0) {
                return parsedCmds;
            } else {
                badCommand();
            }
        }
        return null;
    }

    public void badCommand() {
        for (int i = 0; i < kBadCommandSuffix.Length; i++) {
            screen.drawCharacter(drawableScreenIndex.kBottomScreen, kBadCommandSuffix[i], cursorPos);
            cursorPos = calcCursorPositionForward();
        }

        createPrompt();
    }

    public void displayHit() {
        for (int i = 0; i < kHitCreatureSuffix.Length; i++) {
            screen.drawCharacter(drawableScreenIndex.kBottomScreen, kHitCreatureSuffix[i], cursorPos);
            cursorPos = calcCursorPositionForward();
        }

        screen.applyChanges(drawableScreenIndex.kBottomScreen);
    }

    /// <summary>
    /// Scrolls the bottom screen a row at a time until the cursor, plus room for a new prompt line
    /// or a wrap, fits; promptLine moves up with it.
    /// </summary>
    private bool scrollUpIfNecessary(bool forPrompt) {
        bool prompted = false;
        int offsetForPrompt = ((forPrompt) ? 1 : 0);
        int offsetForNewlineAfterLastCharWritten = (cursorPos.x >= screenSize.x - 1) ? 1 : 0;
        int positionOffset = offsetForPrompt + offsetForNewlineAfterLastCharWritten;

        // if we're going to need a prompt
        while (cursorPos.y >= screenSize.y - positionOffset) {
            prompted = true;
            screen.scrollScreenVertically(drawableScreenIndex.kBottomScreen, kCharHeight);
            --cursorPos.y;
            --promptLine;
        }

        return prompted;
    }

    public void createPrompt(bool resetPos = false) {
        if (resetPos) {
            cursorPos = IntVector2.zero();
            promptLine = 0;
        }

        screen.drawCharacter(drawableScreenIndex.kBottomScreen, ' ', cursorPos);
        cursorPos.x = kPromptString.Length;

        if (scrollUpIfNecessary(true)) {
            // After scrolling, the prompt goes on the last row.
            promptLine = cursorPos.y = screenSize.y - 1;
        } else {
            promptLine = ++cursorPos.y;
        }

        screen.drawString(drawableScreenIndex.kBottomScreen, kPromptString, new IntVector2(0, promptLine));
        screen.drawString(drawableScreenIndex.kBottomScreen, kCursorString, cursorPos);
        screen.applyChanges(drawableScreenIndex.kBottomScreen);
    }

    void OnGUI() {
        Event e = Event.current;
        if (e.isKey) {
            KeyCode downKeyCode = e.keyCode;
            if (e.type.Equals(EventType.KeyDown)) {
                if (downKeyCode == KeyCode.Escape) {
                    gameController.togglePause();
                } else if (downKeyCode > 0 && -1 == downKeys.IndexOf(e.keyCode)) {
                    if (active) {
                        downKeys.Add(downKeyCode);
                        buffer += convertKeyEventToString(downKeyCode);
                    } else if (screen.showingMap) {
                        gameController.showMap(false);
                    } else if (!gameController.playingGame) { // when the game is over, you can just scann to new screen
                        gameController.startNewGame(false);
                    }
                }
            } else if (e.type.Equals(EventType.KeyUp)) {
                downKeys.Remove(downKeyCode);
            }
        }
    }
}
