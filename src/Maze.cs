/*
 * Builds and holds one maze level as a grid with one byte per cell. An open cell packs four
 * two-bit side fields (0 open, 1 door, 2 secret door, 3 wall), and 0xff marks a solid cell.
 * initMazeWithScreen must run first to build the direction and feature tables. generateWithSeed
 * then fills the grid in a fixed order: all walls, a random-walk carve, wall flags, doors, then
 * secret doors. The finished grid drives the movement and sight checks and drawPlayersView, which
 * gathers the cells ahead of the player for the graphics manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class Maze : MonoBehaviour
{
    /// <summary>
    /// Must run before generateWithSeed or any direction lookup, because the step, wall, door and
    /// secret-door arrays are all indexed by (int)mazeDirectionIndex. The order of each array
    /// therefore has to match that enum.
    /// </summary>
    public void initMazeWithScreen(Screen tScreen, int level)
    {
        screen = tScreen;
        mazeLevel = level;

        // The first four entries are the cardinal steps that the wall and door passes wrap with &
        // 3. The diagonals after them are reached by enoughWallBuffer.
        kMazeStepDirections = new IntVector2[] { kMazeStepUp, kMazeStepRight, kMazeStepDown, kMazeStepLeft
                                               , kMazeStepRightUp, kMazeStepRightDown, kMazeStepLeftUp, kMazeStepLeftDown};
        kWallFeatures = new roomFeatures[] { roomFeatures.kWallUp, roomFeatures.kWallRight, roomFeatures.kWallDown, roomFeatures.kWallLeft };
        kDoorFeatures = new roomFeatures[] { roomFeatures.kDoorUp, roomFeatures.kDoorRight, roomFeatures.kDoorDown, roomFeatures.kDoorLeft };
        kSecretDoorFeatures = new roomFeatures[] { roomFeatures.kSecretDoorUp, roomFeatures.kSecretDoorRight, roomFeatures.kSecretDoorDown, roomFeatures.kSecretDoorLeft };
        itemsOnFloor = new List<Item>();
    }


    /// <summary>
    /// The steps depend on their order. Carving needs an all-wall grid. Wall flags must exist
    /// before door placement reads them. The secret-door pass sees the grid the normal doors left.
    /// The defaults give a 32 by 32 grid with 500 open cells, 70 doors and 45 secret doors.
    /// </summary>
    public void generateWithSeed(string seed, int mazeWidth = 32, int mazeHeight = 32, int totalRooms = 500, int totalDoors = 70, int totalSecretDoors = 45)
    {
        size = new IntVector2(mazeWidth, mazeHeight);
        // resetAllValues sizes the grid from size, so size must be set first.
        resetAllValues();
        randomizer = new PseudoRandomizer(seed);
        createRooms(totalRooms);
        addWallFlagsToAllRooms();
        addDoorsToMaze(totalDoors);
        addDoorsToMaze(totalSecretDoors, true);
        // The spin argument is -1 when this maze is above level 0 and a game is in progress, and 6
        // otherwise.
        randomizer.spin( mazeLevel > 0 && GameController.sharedController.playingGame ? -1 : 6 );
    }

    private void resetAllValues()
    {
        // Builds size.x lists of size.y bytes, indexed [x][y], with every cell set to kWallValue.
        positions = new List<List<byte>>();
        for (int x = 0; x < size.x; ++x)
        {
            positions.Add(new List<byte>());
            for (int y = 0; y < size.y; ++y)
            {
                positions[x].Add(kWallValue);
            }
        }
    }

    /// <summary>
    /// Carves open cells by a random walk. The walker keeps one direction for distance steps and
    /// picks a new direction and distance when the run ends, when the next step leaves the grid, or
    /// when carving would break the wall buffer. Stepping onto a cell that is already open passes
    /// through it without counting. The loop runs until exactly totalRooms cells are set to 0, so
    /// totalRooms must not exceed what the walk can open.
    /// </summary>
    private void createRooms(int totalRooms)
    {
        IntVector2 position = randomizer.randomMazePosition();
        mazeDirectionIndex mazeDirection = mazeDirectionIndex.kDown;
        int distance = 0;
        randomizer.randomDirectionAndDistance(ref mazeDirection, ref distance, 8);

        int roomsLeft = totalRooms;
        while (roomsLeft > 0)
        {
            IntVector2 step = stepPositionInDirection(position, mazeDirection);

            // On a rejected step the position is left unchanged, so the walk retries from the same
            // cell in the new direction.
            if (outOfBounds(step))
            {
                // out of bounds
                randomizer.randomDirectionAndDistance(ref mazeDirection, ref distance, 8);
                continue;
            }
            else
            {
                if (getPositionValue(step) == kWallValue)
                {
                    if (!enoughWallBuffer(step))
                    {
                        // not enough wall buffer
                        randomizer.randomDirectionAndDistance(ref mazeDirection, ref distance, 8);
                        continue;
                    }

                    // create the room!
                    setPositionValue(step, 0);
                    --roomsLeft;
                }

                // Once the last room is carved the loop ends without moving the walker.
                if (roomsLeft > 0)
                {
                    position = step;
                    distance--;
                    if (distance == 0)
                    {
                        randomizer.randomDirectionAndDistance(ref mazeDirection, ref distance, 8);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For every open cell, ORs in the wall feature of each cardinal side whose neighbour is a wall
    /// cell. The grid edge counts as wall, because getPositionValue returns kWallValue out of
    /// bounds. Solid cells keep 0xff.
    /// </summary>
    private void addWallFlagsToAllRooms()
    {
        for (int x = 0; x < size.x; ++x)
        {
            positions.Add(new List<byte>());
            for (int y = 0; y < size.y; ++y)
            {
                IntVector2 position = new IntVector2(x, y);
                int value = getPositionValue(position);
                if (value != kWallValue)
                {
                    // Relies on kUp through kLeft being the consecutive indices 0 to 3 of
                    // kWallFeatures.
                    for (mazeDirectionIndex directionIndex = mazeDirectionIndex.kUp; directionIndex <= mazeDirectionIndex.kLeft; ++directionIndex)
                    {
                        if ( getValueInDirection(position, directionIndex) == kWallValue )
                        {
                            value |= (int)(kWallFeatures[(int)directionIndex]);
                        }
                    }
                    setPositionValue(position, value);
                }
            }
        }
    }

    /// <summary>
    /// Each door is written on both sides of one shared edge, so the cell and its neighbour agree.
    /// </summary>
    private void addDoorsToMaze(int totalDoors, bool secretDoors = false)
    {
        for (int doorCount = 0; doorCount < totalDoors; ++doorCount)
        {
            // find room
            IntVector2 roomPosition;
            int value;
            mazeDirectionIndex doorDirection;
            // Retries until it finds an open cell and a side that has none of that side's
            // wall-feature bits set; after the wall-flag pass, such a side faces another open
            // cell. The low two bits of random() give one of the four cardinal directions.
            do {
                do {
                    roomPosition = randomizer.randomMazePosition();
                    value = getPositionValue(roomPosition);
                } while (value == kWallValue);
                doorDirection = (mazeDirectionIndex)(randomizer.random() & 3);
            } while ((value & (int)kWallFeatures[(int)doorDirection]) != 0);

            // create door inside room
            value |= secretDoors ? (int)kSecretDoorFeatures[(int)doorDirection] : (int)kDoorFeatures[(int)doorDirection];
            setPositionValue(roomPosition, value);

            // create door outside of room
            int adjacentValue = getValueInDirection(roomPosition, doorDirection);
            // The opposite side is two steps round the four cardinal indices: 1 gives 3, and 3
            // gives (3+2)&3 = 1.
            mazeDirectionIndex adjacentDoorDirection = (mazeDirectionIndex) ((((int)doorDirection) + 2) & 3);
            adjacentValue |= secretDoors ? (int)kSecretDoorFeatures[(int)adjacentDoorDirection] : (int)kDoorFeatures[(int)adjacentDoorDirection];
            setValueInDirection(roomPosition, doorDirection, adjacentValue);
        }
    }

    /// <summary>
    /// Out-of-bounds reads return kWallValue, so carving, wall flagging and the view all treat the
    /// outside as wall.
    /// </summary>
    public int getPositionValue(IntVector2 position)
    {
        if (outOfBounds(position))
        {
            return kWallValue;
        }
        else
        {
            return positions[position.x][position.y];
        }
    }

    /// <summary>
    /// Unlike the IntVector2 overload, this has no bounds check.
    /// </summary>
    public int getPositionValue(int x, int y)
    {
        return positions[x][y];
    }

    /// <summary>
    /// The value is cast to byte, so bits above 0xff are dropped. There is no bounds check.
    /// </summary>
    public void setPositionValue(IntVector2 position, int value)
    {
        positions[position.x][position.y] = (byte)value;
    }

    public void setPositionValue(int x, int y, int value)
    {
        positions[x][y] = (byte)value;
    }

    /// <summary>
    /// Adds the unit step for any of the eight directions. The result may lie outside the grid.
    /// </summary>
    public IntVector2 stepPositionInDirection(IntVector2 position, mazeDirectionIndex directionIndex)
    {
        IntVector2 step = kMazeStepDirections[(int)directionIndex];
        return position.plus(step);
    }

    public int getValueInDirection(IntVector2 position, mazeDirectionIndex directionIndex)
    {
        IntVector2 step = kMazeStepDirections[(int)directionIndex];
        IntVector2 adjustedPosition = position.plus(step);
        return getPositionValue(adjustedPosition);
    }

    public void setValueInDirection(IntVector2 position, mazeDirectionIndex directionIndex, int value)
    {
        IntVector2 step = kMazeStepDirections[(int)directionIndex];
        IntVector2 adjustedPosition = position.plus(step);
        setPositionValue(adjustedPosition, value);
    }

    public bool outOfBounds(IntVector2 position)
    {
        return position.x < 0 || position.x >= size.x || position.y < 0 || position.y >= size.y;
    }

    /// <summary>
    /// Checks the four corners around the cell: the two side neighbours and the diagonal between
    /// them must not all be 0. During createRooms carved cells still hold 0 and walls hold 0xff, so
    /// this refuses a cell that would complete a 2 by 2 open block. Example: if left, left-up and
    /// up are all open, their sum is 0 and the cell is refused.
    /// </summary>
    public bool enoughWallBuffer(IntVector2 position)
    {
        return (getValueInDirection(position, mazeDirectionIndex.kLeft) + getValueInDirection(position, mazeDirectionIndex.kLeftUp) + getValueInDirection(position, mazeDirectionIndex.kUp)) > 0
            && (getValueInDirection(position, mazeDirectionIndex.kUp) + getValueInDirection(position, mazeDirectionIndex.kRightUp) + getValueInDirection(position, mazeDirectionIndex.kRight)) > 0
            && (getValueInDirection(position, mazeDirectionIndex.kRight) + getValueInDirection(position, mazeDirectionIndex.kRightDown) + getValueInDirection(position, mazeDirectionIndex.kDown)) > 0
            && (getValueInDirection(position, mazeDirectionIndex.kDown) + getValueInDirection(position, mazeDirectionIndex.kLeftDown) + getValueInDirection(position, mazeDirectionIndex.kLeft)) > 0;
    }

    /// <summary>
    /// Reads the two-bit field at bits directionIndex*2. Only a 3 (wall) blocks movement, so doors
    /// and secret doors pass. Example: value 0x34 at index 2 gives (0x34&gt;&gt;4)&amp;3 = 3, which
    /// is blocked. A solid 0xff cell blocks every direction.
    /// </summary>
    public bool canMoveInDirection(IntVector2 pos, mazeDirectionIndex directionIndex)
    {
        int posValue = getPositionValue(pos);
        return !(3 == ((posValue >> ((int)directionIndex * 2)) & 3));
    }

    /// <summary>
    /// Sight passes only a field of 0; any door, secret door or wall stops it.
    /// </summary>
    public bool canSeeInDirection(IntVector2 pos, mazeDirectionIndex directionIndex)
    {
        int posValue = getPositionValue(pos);
        return 0 == ((posValue >> ((int)directionIndex * 2)) & 3);
    }

    /// <summary>
    /// Walks forward from the player's cell and builds a Room for each cell with its side features,
    /// vertical-feature graphics, items and creature. Each cell is added before its front is
    /// tested, so the cell whose front blocks the view is included. At most ten rooms are built,
    /// because roomIndex reaches 10 after the tenth. Examine mode forces sight off, so only the
    /// player's own cell goes to drawExamineScreen. Otherwise the list goes to drawDungeon with
    /// torchOverride, or with the lit torch when no override is given.
    /// </summary>
    public void drawPlayersView(Player player, bool isMoving = false, bool movingBackwards = false, bool examineMode = false, Torch torchOverride = null)
    {
        List<Room> rooms = new List<Room>();
        int roomIndex = 0;
        bool roomVisible = true;
        IntVector2 pos = new IntVector2(player.mapPosition);
        do
        {
            Room room = new Room();
            room.roomFeatures = new List<dungeonTypeIndex>();
            room.roomFeatures.AddRange(roomDungeonTypeIndexes(pos, player.facingDirection));
            room.verticalFeatureVLAs = mazeManager.gameController.vfManager.vlasForVerticalFeature(mazeLevel, pos);
            room.items = itemsAtPostion(pos);
            room.creature = mazeManager.creatureManager.creatureAtPosition(pos, mazeLevel);
            rooms.Add(room);

            roomVisible = examineMode ? false : canSeeInDirection(pos, player.facingDirection);
            pos = stepPositionInDirection(pos, player.facingDirection);
        } while (++roomIndex <= 9 && roomVisible);

        if (examineMode)
        {
            mazeManager.gameController.graphicsManager.drawExamineScreen(rooms[0], player);
        }
        else
        {
            Torch torch = torchOverride ?? player.litTorch;
            mazeManager.gameController.graphicsManager.drawDungeon(rooms, torch, isMoving, movingBackwards);
        }
    }

    /// <summary>
    /// A linear scan of itemsOnFloor that returns a new list, which is empty when nothing lies on
    /// that cell.
    /// </summary>
    public List<Item> itemsAtPostion(IntVector2 pos)
    {
        List<Item> itemsInRoom = new List<Item>();
        foreach (Item item in itemsOnFloor)
        {
            if (pos == item.mapPosition)
            {
                itemsInRoom.Add(item);
            }
        }
        return itemsInRoom;
    }

    /// <summary>
    /// Turns stay within the cardinal indices 0 to 3. Left subtracts one and wraps 0 to 3; right
    /// adds one and around adds two, both masked with &amp; 3. Example: index 3 turned right gives
    /// 4 &amp; 3 = 0. An unmatched turn gives index 0.
    /// </summary>
    public mazeDirectionIndex directionAfterTurn(mazeDirectionIndex currentDir, turnDirection turnDir)
    {
        int newDir = 0;
        switch (turnDir)
        {
            case turnDirection.kLeft :
                newDir = (int)currentDir - 1;
                newDir = newDir < 0 ? 3 : newDir;
                break;
            case turnDirection.kRight :
                newDir = ((int)currentDir + 1) & 3;
                break;
            case turnDirection.kAround :
                newDir = ((int)currentDir + 2) & 3;
                break;
        }
        return (mazeDirectionIndex)newDir;
    }

    /// <summary>
    /// Maps the cell's side fields, relative to the facing direction, to drawing indices for left,
    /// front and right, in that order. A field of 0 gives a passage (a ceiling for the front), 1 a
    /// door, 2 a secret door plus its wall, and 3 a wall. For an open side, a creature in the
    /// neighbouring cell adds a peeking index, using the magic variant when its
    /// attackStrengthMagical is above 0.
    /// </summary>
    List<dungeonTypeIndex> roomDungeonTypeIndexes(IntVector2 pos, mazeDirectionIndex directionIndex)
    {
        List<dungeonTypeIndex> dungeonFeatures = new List<dungeonTypeIndex>();
        int posValue = getPositionValue(pos);
        mazeDirectionIndex leftDir = directionAfterTurn(directionIndex, turnDirection.kLeft);
        switch (((posValue >> ((int)leftDir * 2)) & 3))
        {
            case 0:
                dungeonFeatures.Add(dungeonTypeIndex.kPassageLeft);
                Creature creatureLeft = mazeManager.creatureManager.creatureAtPosition(stepPositionInDirection(pos, leftDir), mazeLevel);
                if (null != creatureLeft)
                {
                    dungeonFeatures.Add(creatureLeft.attackStrengthMagical > 0 ? dungeonTypeIndex.kPeekingMagicCreatureLeft : dungeonTypeIndex.kPeekingCreatureLeft);
                }
                break;
            case 1:
                dungeonFeatures.Add(dungeonTypeIndex.kDoorLeft);
                break;
            case 2:
                dungeonFeatures.Add(dungeonTypeIndex.kSecretDoorLeft);
                dungeonFeatures.Add(dungeonTypeIndex.kWallLeft);
                break;
            case 3:
                dungeonFeatures.Add(dungeonTypeIndex.kWallLeft);
                break;
        }

        // Turning right from the left side gives back the original facing direction.
        mazeDirectionIndex frontDir = directionAfterTurn(leftDir, turnDirection.kRight);
        switch (((posValue >> ((int)frontDir * 2)) & 3))
        {
            case 0:
                dungeonFeatures.Add(dungeonTypeIndex.kCeiling);
                break;
            case 1:
                dungeonFeatures.Add(dungeonTypeIndex.kDoorFront);
                break;
            case 2:
                dungeonFeatures.Add(dungeonTypeIndex.kSecretDoorFront);
                dungeonFeatures.Add(dungeonTypeIndex.kWallFront);
                break;
            case 3:
                dungeonFeatures.Add(dungeonTypeIndex.kWallFront);
                break;
        }

        mazeDirectionIndex rightDir = directionAfterTurn(frontDir, turnDirection.kRight);
        switch (((posValue >> ((int)rightDir * 2)) & 3))
        {
            case 0:
                dungeonFeatures.Add(dungeonTypeIndex.kPassageRight);
                Creature creatureRight = mazeManager.creatureManager.creatureAtPosition(stepPositionInDirection(pos, rightDir), mazeLevel);
                if (null != creatureRight)
                {
                    dungeonFeatures.Add(creatureRight.attackStrengthMagical > 0 ? dungeonTypeIndex.kPeekingMagicCreatureRight : dungeonTypeIndex.kPeekingCreatureRight);
                }
                break;
            case 1:
                dungeonFeatures.Add(dungeonTypeIndex.kDoorRight);
                break;
            case 2:
                dungeonFeatures.Add(dungeonTypeIndex.kSecretDoorRight);
                dungeonFeatures.Add(dungeonTypeIndex.kWallRight);
                break;
            case 3:
                dungeonFeatures.Add(dungeonTypeIndex.kWallRight);
                break;
        }
        return dungeonFeatures;
    }

    /// <summary>
    /// Clears the maze screen and plots one point for each cell below kWallValue at its grid
    /// coordinates, then applies the changes.
    /// </summary>
    public void drawMaze()
    {
        screen.clearScreen(drawableScreenIndex.kMazeScreen);
        for (int x = 0; x < size.x; ++x)
        {
            positions.Add(new List<byte>());
            for (int y = 0; y < size.y; ++y)
            {
                if (positions[x][y] < kWallValue)
                    screen.plot(drawableScreenIndex.kMazeScreen, x, y);
            }
        }
        screen.applyChanges(drawableScreenIndex.kMazeScreen);
    }


    /// <summary>
    /// Only the floor items are saved; the grid is not part of the save data.
    /// </summary>
    public MazeSaveData generateSaveData()
    {
        MazeSaveData saveData = new MazeSaveData();

        saveData.itemsOnFloor = new List<ItemSaveData>();
        foreach (Item item in itemsOnFloor)
        {
            saveData.itemsOnFloor.Add(item.generateSaveData());
        }

        return saveData;
    }

    /// <summary>
    /// Spawns each saved item from its prefab name, parents it under the maze and appends it to
    /// itemsOnFloor. An entry whose prefab cannot be made is skipped.
    /// </summary>
    public void loadFromSaveData(MazeSaveData saveData)
    {
        foreach (ItemSaveData itemSaveData in saveData.itemsOnFloor)
        {
            GameObject itemGO = PrefabFactory.gameObjectForPrefabName(itemSaveData.name);
            if (null != itemGO)
            {
                itemGO.transform.parent = this.transform;
                Item item = itemGO.GetComponent<Item>();
                item.loadFromSaveData(itemSaveData);
                itemsOnFloor.Add(item);
            }
        }
    }







    /// <summary>
    /// 0xff sets all four two-bit side fields to 3, so a solid cell reads as walled on every side.
    /// </summary>
    public const byte kWallValue = 0xff;

    private IntVector2[] kMazeStepDirections;
    private roomFeatures[] kWallFeatures;
    private roomFeatures[] kDoorFeatures;
    private roomFeatures[] kSecretDoorFeatures;

    /// <summary>
    /// Up is -1 in y, so y grows downward in the grid.
    /// </summary>
    private IntVector2 kMazeStepUp = new IntVector2(0, -1);
    private IntVector2 kMazeStepRight = new IntVector2(1, 0);
    private IntVector2 kMazeStepDown = new IntVector2(0, 1);
    private IntVector2 kMazeStepLeft = new IntVector2(-1, 0);
    private IntVector2 kMazeStepRightUp = new IntVector2(1, -1);
    private IntVector2 kMazeStepRightDown = new IntVector2(1, 1);
    private IntVector2 kMazeStepLeftDown = new IntVector2(-1, 1);
    private IntVector2 kMazeStepLeftUp = new IntVector2(-1, -1);

    private List<List<byte>> positions;
    private Screen screen;

    public MazeManager mazeManager;

    public PseudoRandomizer randomizer;
    public int mazeLevel;

    public IntVector2 size;

    public List<Item> itemsOnFloor;
}
