/*
 * Lets the player register nearby world props as doors, save them to JSON, and keep locked ones
 * pinned at their saved pose on every tick. The constructor reads key bindings from an INI file,
 * loads an optional lock sound, builds the LemonUI menus and reloads saved doors and buildings.
 * OnTick then draws lock icons, processes the menus, draws preview and radius markers, and calls
 * HandleDoors. OnKeyDown opens the menu, steps group and radius, and toggles the nearest door.
 * Saved doors are matched back to live props by model hash near their saved coordinates, and every
 * door edit rewrites doors.json at once.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Media;

public class DoorLockSystem : Script
{
    /// <summary>
    /// Created in the constructor before LoadSettings reads from it.
    /// </summary>
    IniFile ini;

    /// <summary>
    /// A relative path, so it resolves against the process's current directory, as the other paths
    /// here do.
    /// </summary>
    string iniPath = "scripts\\DoorGateLock\\DoorGateLock.ini";

    /// <summary>
    /// Defaults, replaced by LoadSettings when the INI holds a parseable key name.
    /// </summary>
    Keys menuKey = Keys.F6;
    Keys toggleKey = Keys.E;

    ObjectPool pool;

    /// <summary>
    /// Flipped by the Toggle Preview item; the preview box is drawn only while this is true and the
    /// main menu is visible.
    /// </summary>
    bool showPreview = false;
    /// <summary>
    /// Replaced wholesale by LoadDoors when doors.json exists; otherwise it starts empty.
    /// </summary>
    List<DoorData> doors = new List<DoorData>();
    List<BuildingData> buildings =
        new List<BuildingData>();

    /// <summary>
    /// Ends with a separator because other paths are built by plain concatenation, such as folder +
    /// "short_lock.wav".
    /// </summary>
    string folder = "scripts\\DoorGateLock\\";
    string savePath = "scripts\\DoorGateLock\\doors.json";
    /// <summary>
    /// Set by OpenBuildingDoorList and stamped onto each door AddDoor creates; "None" matches the
    /// DoorData default.
    /// </summary>
    string currentBuilding = "None";

        NativeMenu mainMenu;
        NativeMenu doorListMenu;

        NativeMenu doorOptionsMenu;
        NativeMenu buildingMenu;

        NativeItem addDoorItem;
        NativeItem renameItem;
        NativeItem statusItem;
        NativeItem groupItem;
        NativeItem radiusItem;
        NativeItem buildingItem;
        NativeItem lockToggleItem;
        NativeItem deleteItem;

        /// <summary>
        /// Set when an entry in the door list is activated; every Door Options handler and the
        /// arrow-key edits act on it.
        /// </summary>
        DoorData selectedDoor;

        /// <summary>
        /// Refreshed on every tick while the main menu is visible to the closest prop within 6 m of
        /// the player; AddDoor captures whatever it holds at that moment.
        /// </summary>
        Prop previewDoor;
        SoundPlayer sound;

    // sprite icons for door locked/unlocked
    private GTA.UI.CustomSprite lockedIcon = null;
    private GTA.UI.CustomSprite unlockedIcon = null;
    // housekeeping for icon load attempts
    private DateTime nextIconLoadAttempt = DateTime.MinValue;
    /// <summary>
    /// Stays null until the first LoadIcons call sets it, so the failure logger skips writing if
    /// path building itself threw.
    /// </summary>
    private string iconLogPath = null;

    /// <summary>
    /// Loading order matters: settings must be read before the startup notification uses the
    /// keys, and the menu must exist before LoadBuildings fills buildingMenu.
    /// </summary>
    public DoorLockSystem()
    {
        // Creates the data folder up front, because the later WriteAllText calls for doors.json
        // and buildings.json do not create directories.
        Directory.CreateDirectory(folder);

        // create IniFile helper and ensure defaults
        ini = new IniFile(iniPath);
        // Writes the default INI only when the file is missing, so user edits survive restarts.
        ini.WriteDefault();

        LoadSettings();
        // LoadSound's result feeds the notification's Loaded/Missing line.
        ShowStartupMessage(LoadSound());

        // icon loading is deferred to tick (will retry periodically) to ensure the
        // rendering context is ready and to produce diagnostics if something goes wrong.

        SetupMenu();
        // Reads the saved doors before the tick handler is attached, so the first HandleDoors pass
        // already sees them.
        LoadDoors();
        LoadBuildings();

        // Handlers are attached last, so OnTick never runs before pool and the menus exist.
        Tick += OnTick;
        KeyDown += OnKeyDown;
    }

    /// <summary>
    /// Looks for the PNGs under a DoorGateLock folder beside the application base directory, not
    /// under the relative scripts folder the rest of the script uses. Each WriteAllText overwrites
    /// icons.log, so the file holds only the latest status line.
    /// </summary>
    void LoadIcons()
    {
        try
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            string modDir = System.IO.Path.Combine(basePath, "DoorGateLock");
            iconLogPath = System.IO.Path.Combine(modDir, "icons.log");
            System.IO.File.WriteAllText(iconLogPath, DateTime.Now + " Starting icon load from " + modDir);

            string lockedPath = System.IO.Path.Combine(modDir, "locked.png");
            string unlockedPath = System.IO.Path.Combine(modDir, "unlocked.png");

            // Both images must exist; the thrown exception is caught below and leaves both icons
            // null, so DrawDoorIcons keeps retrying.
            if (!System.IO.File.Exists(lockedPath) || !System.IO.File.Exists(unlockedPath))
                throw new System.IO.FileNotFoundException("Expected locked.png and unlocked.png in " + modDir);

            // Each icon is drawn at 32×32 with a white tint and no rotation.
            lockedIcon = new CustomSprite(lockedPath, new System.Drawing.SizeF(32f, 32f), System.Drawing.PointF.Empty, System.Drawing.Color.White, 0f, true);
            unlockedIcon = new CustomSprite(unlockedPath, new System.Drawing.SizeF(32f, 32f), System.Drawing.PointF.Empty, System.Drawing.Color.White, 0f, true);

            System.IO.File.WriteAllText(iconLogPath, DateTime.Now + " Icons loaded successfully from " + modDir);
        }
        catch (Exception ex)
        {
            lockedIcon = null;
            unlockedIcon = null;

            // A logging failure is swallowed so that it cannot escape into the tick handler.
            try { if (!string.IsNullOrEmpty(iconLogPath)) System.IO.File.WriteAllText(iconLogPath, DateTime.Now + " Icon load failed: " + ex); } catch { }
        }
    }

    void DrawDoorIcons()
    {
        // Lazy-load icons on tick, retrying every few seconds until they are available.
        if (lockedIcon == null || unlockedIcon == null)
        {
            // nextIconLoadAttempt starts at DateTime.MinValue, so the first tick tries at once,
            // and later tries are spaced 5 seconds apart in UTC.
            if (DateTime.UtcNow >= nextIconLoadAttempt)
            {
                nextIconLoadAttempt = DateTime.UtcNow.AddSeconds(5);
                LoadIcons();
            }
        }

        Ped ped = Game.Player.Character;
        if (ped == null) return;

        foreach (var d in doors)
        {
            // The catch in LoadIcons clears both sprites together, so either both icons are
            // present or neither is.
            CustomSprite icon = d.Locked ? lockedIcon : unlockedIcon;
            if (icon == null) continue;

            // Simple distance check against the saved door position.
            Vector3 baseDoorPos = new Vector3(d.X, d.Y, d.Z);
            // Uses the same per-door radius (7 m by default) that ToggleNearbyDoor uses, measured
            // from the saved position rather than the live prop.
            if (baseDoorPos.DistanceTo(ped.Position) > d.Radius)
                continue;

            if (d.Door == null || !d.Door.Exists())
                TryFindDoor(d);

            if (d.Door == null || !d.Door.Exists())
                continue;

            // Compute the center of the loaded prop using its model dimensions.
            Model doorModel = d.Door.Model;
            // Takes the centre of the model's bounding box, lowered by 0.15 along local Z. For
            // example, min (-0.6,-0.1,0) and max (0.6,0.1,2.1) give an offset of (0,0,0.9).
            // GetOffsetPosition applies the prop's current rotation, so the icon follows a
            // swung-open door.
            doorModel.GetDimensions(out Vector3 min, out Vector3 max);

            Vector3 localOffset = new Vector3(
                (min.X + max.X) * 0.5f,
                (min.Y + max.Y) * 0.5f,
                (min.Z + max.Z) * 0.5f - 0.15f
            );

            Vector3 doorPos = d.Door.GetOffsetPosition(localOffset);
            // A drawing failure for one door is ignored so the remaining doors still get icons.
            try { icon.WorldDraw(doorPos); } catch { }
        }
    }

    void ShowStartupMessage(bool soundLoaded)
    {
        // The ~x~ tokens are GTA text colour codes, and ~s~ resets the colour; the keys are shown
        // by their Keys enum names.
        Notification.Show(
            "~b~DoorGateLock Loaded~s~\n" +
            "Menu Key: ~y~" + menuKey + "~s~\n" +
            "Toggle Key: ~y~" + toggleKey + "~s~\n" +
            "Sound: " + (soundLoaded ? "~g~Loaded" : "~r~Missing") + "~s~\n" +
            "~o~Author: PelnoNia"
        );
    }

    /// <summary>
    /// Returns true only when the file exists and loads; in every other case sound stays null and
    /// PlaySound does nothing.
    /// </summary>
    bool LoadSound()
    {
        try
        {
            string soundPath = folder + "short_lock.wav";

            if (File.Exists(soundPath))
            {
                sound = new SoundPlayer(soundPath);
                sound.Load();
                return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// SoundPlayer.Play plays on a separate thread, so the tick is not blocked; any exception is
    /// discarded.
    /// </summary>
    void PlaySound()
    {
        try
        {
            if (sound != null)
                sound.Play();
        }
        catch { }
    }

    /// <summary>
    /// All four menus go into one ObjectPool, so pool.Process in OnTick draws whichever is visible.
    /// doorOptionsMenu is not attached as a submenu; it is shown by setting Visible from the
    /// door-list handlers. The option item titles are placeholders that the Update*Display methods
    /// overwrite when a door is selected.
    /// </summary>
    void SetupMenu()
{
    pool = new ObjectPool();

    mainMenu =
        new NativeMenu("Door Manager", "");
    mainMenu.MouseBehavior =
    MenuMouseBehavior.Disabled;

    pool.Add(mainMenu);

    buildingMenu =
    new NativeMenu("Buildings", "");
    doorListMenu =
    new NativeMenu("Door List", "");

    doorOptionsMenu =
    new NativeMenu("Door Options", "");

    buildingMenu.MouseBehavior =
    MenuMouseBehavior.Disabled;

    doorListMenu.MouseBehavior =
        MenuMouseBehavior.Disabled;

    doorOptionsMenu.MouseBehavior =
        MenuMouseBehavior.Disabled;

    pool.Add(buildingMenu);

    pool.Add(doorListMenu);

    pool.Add(doorOptionsMenu);

    // Add Building
    NativeItem addBuildingItem =
    new NativeItem("Add Building");

    mainMenu.Add(addBuildingItem);

    addBuildingItem.Activated +=
    (s, e) =>
    {
        AddBuilding();
    };

    // Add Door
    addDoorItem =
        new NativeItem("Add Door");

    mainMenu.Add(addDoorItem);

    addDoorItem.Activated +=
        (s, e) =>
        {
            AddDoor();
        };

    // Toggle Preview
    NativeItem previewItem =
        new NativeItem(
            "Toggle Preview");

    mainMenu.Add(previewItem);

    previewItem.Activated +=
        (s, e) =>
        {
            showPreview =
                !showPreview;
        };

    // AddSubMenu adds an item that opens the given menu; buildingMenu is filled by
    // RefreshBuildingMenu.
    mainMenu.AddSubMenu(
        buildingMenu,
        "Buildings"
    );

    mainMenu.AddSubMenu(
        doorListMenu,
        "Door List"
    );

    renameItem =
        new NativeItem("Rename Door");

    // Display only: no handler is attached, and UpdateStatusDisplay rewrites its title.
    statusItem =
        new NativeItem("Status");

    groupItem =
        new NativeItem("Group: 1");

    buildingItem =
    new NativeItem("Building: None");

    // No Activated handler is attached; radius changes only through the Left and Right keys in
    // OnKeyDown.
    radiusItem =
        new NativeItem("Radius: 7m");

    lockToggleItem =
        new NativeItem("Lock / Unlock");

    deleteItem =
        new NativeItem("Delete Door");

    doorOptionsMenu.Add(renameItem);
    doorOptionsMenu.Add(statusItem);
    doorOptionsMenu.Add(groupItem);
    doorOptionsMenu.Add(buildingItem);
    doorOptionsMenu.Add(radiusItem);
    doorOptionsMenu.Add(lockToggleItem);
    doorOptionsMenu.Add(deleteItem);

    renameItem.Activated +=
        (s, e) =>
        {
            RenameDoor();
        };

    groupItem.Activated +=
    (s, e) =>
    {
        SetDoorGroup();
    };

    buildingItem.Activated +=
    (s, e) =>
    {
        SetDoorBuilding();
    };

    lockToggleItem.Activated +=
        (s, e) =>
        {
            ToggleSelectedDoor();
        };

    deleteItem.Activated +=
        (s, e) =>
        {
            DeleteDoor();
        };
}

    /// <summary>
    /// The order of steps per tick: icons first, then menu processing, then the preview and radius
    /// markers, and finally the re-pinning of locked doors.
    /// </summary>
    void OnTick(object sender, EventArgs e)
    {
        // Draw lock/unlock icons above doors (works even when menus are closed)
        DrawDoorIcons();

        pool.Process();

        if (mainMenu.Visible)
        {
            // Runs only while mainMenu itself is visible, not while a submenu is open, so
            // previewDoor holds the value from the last tick the main menu was shown.
            FindPreviewDoor();

            if (
                previewDoor != null &&
                showPreview
            )
            {
                DrawPreviewDoor();
            }
        }

        if (
            doorOptionsMenu.Visible &&
            selectedDoor != null
        )
        {
            DrawSelectedDoorRadius();
        }
         // Runs whether or not a menu is open, so locked doors are held in place continuously.
         HandleDoors();
    }

    /// <summary>
    /// Typed input is limited to 3 characters and pre-filled with the current group, then clamped
    /// to 0–100. For example, "250" becomes 100 and "-5" becomes 0. Empty or non-numeric input
    /// leaves the group unchanged.
    /// </summary>
    void SetDoorGroup()
{
    if (selectedDoor == null)
        return;

    string input =
        Game.GetUserInput(
            WindowTitle.EnterMessage20,
            selectedDoor.Group.ToString(),
            3
        );

    int group;

    if (
        !string.IsNullOrWhiteSpace(input) &&
        int.TryParse(input, out group)
    )
    {
        if (group < 0)
            group = 0;

        if (group > 100)
            group = 100;

        selectedDoor.Group = group;

        UpdateGroupDisplay();

        SaveDoors();
    }
}

    void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == menuKey)
        {
            // Opening the menu rebuilds the door list with every door, not only those of
            // currentBuilding.
            mainMenu.Visible = !mainMenu.Visible;

            RefreshDoorList();
        }

        // The arrow and Backspace edits apply only while the options menu is open with a door
        // selected.
        if (
            doorOptionsMenu.Visible &&
            selectedDoor != null
        )
        {
            // LEFT ARROW
            if (
                e.KeyCode ==
                Keys.Left
            )
            {
                // Left lowers the highlighted value by 1: the group stops at 0 and the radius at 2
                // m. Each change is shown and saved at once.
                if (
                    doorOptionsMenu.SelectedItem ==
                    groupItem
                )
                {
                    selectedDoor.Group--;

                    if (
                        selectedDoor.Group < 0
                    )
                        selectedDoor.Group = 0;

                    UpdateGroupDisplay();

                    SaveDoors();
                }

                if (
                    doorOptionsMenu.SelectedItem ==
                    radiusItem
                )
                {
                    selectedDoor.Radius--;

                    if (
                        selectedDoor.Radius < 2f
                    )
                        selectedDoor.Radius = 2f;

                    UpdateRadiusDisplay();

                    SaveDoors();
                }
            }

            // BACKSPACE
            if (
                e.KeyCode ==
                Keys.Back
            )
            {
                // Backspace steps back from the options to the door list and returns early, so the
                // toggle-key check below is skipped for that press.
                if (
                    doorOptionsMenu.Visible
                )
                {
                    doorOptionsMenu.Visible =
                        false;

                    doorListMenu.Visible =
                        true;

                    return;
                }

                else if (
                    doorListMenu.Visible
                )
                {
                    doorListMenu.Visible =
                        false;

                    mainMenu.Visible =
                        true;

                    return;
                }
            }

            // RIGHT ARROW
            if (
                e.KeyCode ==
                Keys.Right
            )
            {
                // Right raises the highlighted value by 1: the group is capped at 100 and the
                // radius at 15 m, so arrow steps keep the radius within 2–15 m.
                if (
                    doorOptionsMenu.SelectedItem ==
                    groupItem
                )
                {
                    selectedDoor.Group++;

                    if (
                        selectedDoor.Group > 100
                    )
                        selectedDoor.Group = 100;

                    UpdateGroupDisplay();

                    SaveDoors();
                }

                if (
                    doorOptionsMenu.SelectedItem ==
                    radiusItem
                )
                {
                    selectedDoor.Radius++;

                    if (
                        selectedDoor.Radius > 15f
                    )
                        selectedDoor.Radius = 15f;

                    UpdateRadiusDisplay();

                    SaveDoors();
                }
            }
        }

        // Checked independently of menu state, so the toggle key works with the menus open or
        // closed.
        if (e.KeyCode == toggleKey)
        {
            ToggleNearbyDoor();
        }
    }

    /// <summary>
    /// Does nothing unless a preview prop exists, which needs the main menu to have been visible. A
    /// new door takes the DoorData defaults (group 0, radius 7, locked), so the next HandleDoors
    /// pass freezes it at the captured pose.
    /// </summary>
    void AddDoor()
    {
        if (previewDoor == null)
            return;

        string name =
            Game.GetUserInput(
                WindowTitle.EnterMessage20,
                "",
                20
            );

        if (
            !string.IsNullOrWhiteSpace(
                name
            )
        )
        {
            DoorData d =
                new DoorData();
            
            d.Building =
                currentBuilding;

            d.Name = name;

            // Stored as the decimal string of the int hash, which TryFindDoor parses back with
            // int.TryParse.
            d.Model =
                previewDoor.Model.Hash.ToString();

            d.X =
                previewDoor.Position.X;

            d.Y =
                previewDoor.Position.Y;

            d.Z =
                previewDoor.Position.Z;

            d.RotX =
                previewDoor.Rotation.X;

            d.RotY =
                previewDoor.Rotation.Y;

            d.RotZ =
                previewDoor.Rotation.Z;

            // Caching the live prop avoids a lookup on the next tick.
            d.Door =
                previewDoor;

            doors.Add(d);

            SaveDoors();

            RefreshDoorList();
        }
    }

    /// <summary>
    /// Each entry's name is prefixed red when locked and green when unlocked. The foreach variable
    /// is fresh for each iteration, so each handler selects its own door.
    /// </summary>
    void RefreshDoorList()
{
    doorListMenu.Clear();
    
        foreach (var d in doors)
        {
            NativeItem item =
                new NativeItem(
                    d.Locked
                        ? "~r~" + d.Name
                        : "~g~" + d.Name
                );

            item.Activated +=
                (sender, e) =>
                {
                    selectedDoor = d;
                    UpdateGroupDisplay();
                    UpdateBuildingDisplay();
                    UpdateRadiusDisplay();
                    UpdateStatusDisplay();

                    doorListMenu.Visible =
                        false;

                    doorOptionsMenu.Visible =
                        true;
                };

            doorListMenu.Add(item);
        }
    }

    /// <summary>
    /// Counts doors that share both group and building, including the selected one. For example,
    /// three doors in group 2 of one building show "Group: 2 (3 doors)".
    /// </summary>
    void UpdateGroupDisplay()
    {
        int count = 0;

        foreach (var door in doors)
        {
            if (
                door.Group ==
                selectedDoor.Group
                &&
                door.Building ==
                selectedDoor.Building
            )
            {
                count++;
            }
        }

        groupItem.Title =
            "Group: " +
            selectedDoor.Group +
            " (" +
            count +
            " doors)";
    }

    /// <summary>
    /// The float is formatted directly, so the default 7 shows as "Radius: 7m".
    /// </summary>
    void UpdateRadiusDisplay()
    {
        radiusItem.Title =
            "Radius: " +
            selectedDoor.Radius +
            "m";
    }
    void UpdateStatusDisplay()
    {
        statusItem.Title =
            selectedDoor.Locked
                ? "~r~Status: LOCKED"
                : "~g~Status: UNLOCKED";
    }

    /// <summary>
    /// Pre-fills the current name; blank input is ignored, and the list is rebuilt so the new name
    /// appears.
    /// </summary>
    void RenameDoor()
{
    string newName =
        Game.GetUserInput(
            WindowTitle.EnterMessage20,
            selectedDoor.Name,
            20
        );

    if (
        !string.IsNullOrWhiteSpace(
            newName
        )
    )
    {
        selectedDoor.Name =
            newName;

        SaveDoors();

        RefreshDoorList();
    }
}

    /// <summary>
    /// Removes the door from the saved list only; the prop in the world is not touched here.
    /// </summary>
    void DeleteDoor()
{
    doors.Remove(selectedDoor);

    SaveDoors();

    doorOptionsMenu.Visible =
        false;

    RefreshDoorList();
}

    /// <summary>
    /// Flips only the selected door, unlike ToggleNearbyDoor, which applies the change to its whole
    /// group.
    /// </summary>
    void ToggleSelectedDoor()
{
    selectedDoor.Locked =
        !selectedDoor.Locked;

    UpdateStatusDisplay();

    PlaySound();

    SaveDoors();

    RefreshDoorList();
}

    /// <summary>
    /// Acts on the first door in list order whose saved position lies strictly within its radius,
    /// then returns. Where radii overlap, the earlier-saved door wins.
    /// </summary>
    void ToggleNearbyDoor()
{
    Ped ped =
        Game.Player.Character;

    Vector3 playerPos =
        ped.Position;

    foreach (var d in doors)
    {
        Vector3 doorPos =
            new Vector3(
                d.X,
                d.Y,
                d.Z
            );

        if (
            doorPos.DistanceTo(
                playerPos
            ) <
            d.Radius
        )
        {
            if (
                d.Door == null
            )
            {
                TryFindDoor(d);
            }

            // If the prop still cannot be found, the method returns without toggling and without
            // checking later doors.
            if (
                d.Door == null
            )
                return;

            int group =
    d.Group;

// The new state comes from the triggering door and is applied to the whole group, so a mixed group
// becomes uniform. For example, with A locked and B unlocked in group 3, toggling near A unlocks
// both.
bool newLockState =
    !d.Locked;

// Group 0 means the door is toggled alone.
if (group == 0)
{
    d.Locked =
        newLockState;
}
else
{
    foreach (var currentDoor in doors)
{
    if (
        currentDoor.Group == group
        &&
        currentDoor.Building ==
        d.Building
    )
    {
        if (
            currentDoor.Door == null
        )
        {
            // Members whose prop is not found are still flipped; HandleDoors applies the state
            // once they are located.
            TryFindDoor(currentDoor);
        }

        currentDoor.Locked =
            newLockState;
    }
}
}

            PlaySound();

            SaveDoors();

            RefreshDoorList();

            return;
        }
    }
}

    /// <summary>
    /// Called on every tick. A locked door is moved back to its saved coordinates and rotation and
    /// then frozen, so it snaps back whenever something moves it. An unlocked door is only
    /// unfrozen, letting the game move it freely.
    /// </summary>
    void HandleDoors()
    {
        foreach (var d in doors)
        {
            // Retry finding door if missing OR despawned
            if (
                d.Door == null ||
                !d.Door.Exists()
            )
            {
                // Props can despawn and respawn as the player moves, so the lookup is retried
                // until a live prop is held.
                TryFindDoor(d);
            }

            if (
                d.Door == null ||
                !d.Door.Exists()
            )
                continue;

            if (d.Locked)
            {
                // Move door back to saved coords
                Function.Call(
                    Hash.SET_ENTITY_COORDS,
                    d.Door.Handle,
                    d.X,
                    d.Y,
                    d.Z,
                    false,
                    false,
                    false,
                    true
                );

                // Set saved rotation angle
                Function.Call(
                    Hash.SET_ENTITY_ROTATION,
                    d.Door.Handle,
                    d.RotX,
                    d.RotY,
                    d.RotZ,
                    2,
                    true
                );

                // Freeze prop position
                Function.Call(
                    Hash.FREEZE_ENTITY_POSITION,
                    d.Door.Handle,
                    true
                );
            }
            else
            {
                // Let door open normally
                Function.Call(
                    Hash.FREEZE_ENTITY_POSITION,
                    d.Door.Handle,
                    false
                );
            }
        }
    }

    /// <summary>
    /// Searches within 3.5 m of the saved position for a prop of the saved model. When the hash
    /// does not parse or nothing is found, d.Door keeps its previous value.
    /// </summary>
    void TryFindDoor(DoorData d)
{
    int modelHash;

    if (
        !int.TryParse(
            d.Model,
            out modelHash
        )
    )
        return;

    Prop found =
        World.GetClosestProp(
            new Vector3(
                d.X,
                d.Y,
                d.Z
            ),
            3.5f,
            new Model(modelHash)
        );

    if (
        found != null &&
        found.Exists()
    )
    {
        d.Door = found;
    }
}

/// <summary>
/// Matches any model; the result may be null when no prop lies within 6 m.
/// </summary>
void FindPreviewDoor()
{
    previewDoor =
        World.GetClosestProp(
            Game.Player.Character
                .Position,
            6f
        );
}

    /// <summary>
    /// Adds the model's local bounds straight to the prop position without applying its rotation,
    /// giving a world-axis-aligned green box at alpha 120.
    /// </summary>
    void DrawPreviewDoor()
{
    previewDoor.Model.GetDimensions(
        out Vector3 min,
        out Vector3 max
    );

    Vector3 pos =
        previewDoor.Position;

    Vector3 newMin =
        new Vector3(
            pos.X +
            min.X,

            pos.Y +
            min.Y,

            pos.Z +
            min.Z
        );

    Vector3 newMax =
        new Vector3(
            pos.X +
            max.X,

            pos.Y +
            max.Y,

            pos.Z +
            max.Z
        );

    Function.Call(
        Hash.DRAW_BOX,

        newMin.X,
        newMin.Y,
        newMin.Z,

        newMax.X,
        newMax.Y,
        newMax.Z,

        0,
        255,
        0,
        120
    );
}
    /// <summary>
    /// Keys parse case-insensitively, so "f7" gives Keys.F7, while an unknown name falls back to
    /// the default. The catch covers I/O failures and reports them with a notification.
    /// </summary>
    void LoadSettings()
{
    try
    {
        string menuStr = ini.Read("KEYBINDS", "MenuKey", "F6").Trim();
        string toggleStr = ini.Read("KEYBINDS", "ToggleKey", "E").Trim();

        if (!Enum.TryParse(menuStr, true, out menuKey))
            menuKey = Keys.F6;

        if (!Enum.TryParse(toggleStr, true, out toggleKey))
            toggleKey = Keys.E;
    }
    catch
    {
        menuKey = Keys.F6;
        toggleKey = Keys.E;

        Notification.Show("~r~INI load failed");
    }
}

    /// <summary>
    /// Rewrites the whole file on each call; the Prop reference is marked JsonIgnore, so only the
    /// saved data fields are written.
    /// </summary>
    void SaveDoors()
{
    string json =
        JsonConvert.SerializeObject(
            doors,
            Newtonsoft.Json.Formatting.Indented
        );

    File.WriteAllText(
        savePath,
        json
    );
}

    /// <summary>
    /// Draws a flat yellow disc 0.15 high, centred 0.5 below the saved point, with a diameter of
    /// twice the radius (14 m at the default 7), matching the toggle and icon range.
    /// </summary>
    void DrawSelectedDoorRadius()
{
    if (selectedDoor == null)
        return;

    Vector3 center =
        new Vector3(
            selectedDoor.X,
            selectedDoor.Y,
            selectedDoor.Z - 0.5f
        );

    World.DrawMarker(

        MarkerType.VerticalCylinder,

        center,

        Vector3.Zero,
        Vector3.Zero,

        new Vector3(
            selectedDoor.Radius * 2f,
            selectedDoor.Radius * 2f,
            0.15f
        ),

        System.Drawing.Color.FromArgb(
            80,
            System.Drawing.Color.Yellow
        )

    );
}

    void LoadDoors()
    {
        // With no save file, the empty list from the field initialiser is kept.
        if (!File.Exists(savePath))
            return;

        string json =
            File.ReadAllText(
                savePath
            );

        doors =
            JsonConvert
                .DeserializeObject<
                    List<DoorData>
                >(json);

        // Props may not be streamed in yet at startup; those doors keep a null Door until
        // HandleDoors finds them later.
        foreach (var d in doors)
        {
            TryFindDoor(d);

            if (
                d.Door != null &&
                d.Locked
            )
            {
                Function.Call(
                    Hash.FREEZE_ENTITY_POSITION,
                    d.Door.Handle,
                    true
                );
            }
        }
    }

    /// <summary>
    /// Names are not checked for duplicates; doors refer to buildings by name, so two buildings
    /// with the same name share one door list.
    /// </summary>
    void AddBuilding()
{
    string name =
        Game.GetUserInput(
            WindowTitle.EnterMessage20,
            "New Building",
            20
        );

    if (!string.IsNullOrWhiteSpace(name))
    {
        BuildingData building =
            new BuildingData();

        building.Name = name;

        buildings.Add(building);

        SaveBuildings();

        RefreshBuildingMenu();

        Notification.Show(
            "~g~Building created: ~s~" + name
        );
    }
}

void SaveBuildings()
{
    string path =
        folder +
        "buildings.json";

    string json =
        JsonConvert.SerializeObject(
            buildings,
            Newtonsoft.Json.Formatting.Indented
        );

    File.WriteAllText(path, json);
}

/// <summary>
/// Each entry's handler opens that building's filtered door list.
/// </summary>
void RefreshBuildingMenu()
{
buildingMenu.Clear();

    foreach (var b in buildings)
{
    NativeItem buildingItemUi =
        new NativeItem(
            b.Name
        );

    buildingItemUi.Activated +=
        (s, e) =>
        {
            OpenBuildingDoorList(
                b.Name
            );
        };

    buildingMenu.Add(
        buildingItemUi
    );
}
}

/// <summary>
/// With no file, the list stays empty and the Buildings menu has no entries.
/// </summary>
void LoadBuildings()
{
    string path =
        folder +
        "buildings.json";

    if (File.Exists(path))
    {
        string json =
            File.ReadAllText(path);

        buildings =
            JsonConvert
                .DeserializeObject<
                    List<BuildingData>
                >(json);

        RefreshBuildingMenu();
    }
}

/// <summary>
/// Cycles the door to the next building in list order. A building not in the list, such as "None",
/// gives index -1 and so becomes the first building. For example, with [A,B,C] and the door in C,
/// index 2 wraps to 0 and gives A.
/// </summary>
void SetDoorBuilding()
{
    if (selectedDoor == null)
        return;

    if (
        buildings.Count == 0
    )
    {
        Notification.Show(
            "~r~No buildings created!"
        );

        return;
    }

    int currentIndex = -1;

    for (
        int i = 0;
        i < buildings.Count;
        i++
    )
    {
        if (
            buildings[i].Name ==
            selectedDoor.Building
        )
        {
            currentIndex = i;
            break;
        }
    }

    currentIndex++;

    if (
        currentIndex >=
        buildings.Count
    )
    {
        currentIndex = 0;
    }

    selectedDoor.Building =
        buildings[
            currentIndex
        ].Name;

    UpdateBuildingDisplay();

    SaveDoors();
}

void UpdateBuildingDisplay()
{
    buildingItem.Title =
        "Building: " +
        selectedDoor.Building;
}

/// <summary>
/// Besides filtering the list, this sets currentBuilding, so later doors added through AddDoor are
/// assigned to this building until another is opened.
/// </summary>
void OpenBuildingDoorList(
    string buildingName
)
{
    currentBuilding =
        buildingName;

    doorListMenu.Clear();

    foreach (
        var d in doors
    )
    {
        if (
            d.Building !=
            buildingName
        )
            continue;

        NativeItem doorItem =
            new NativeItem(
                d.Locked
                    ? "~r~" + d.Name
                    : "~g~" + d.Name
            );

        doorItem.Activated +=
            (sender, e) =>
            {
                selectedDoor = d;

                UpdateGroupDisplay();
                UpdateBuildingDisplay();
                UpdateRadiusDisplay();
                UpdateStatusDisplay();

                doorListMenu.Visible =
                    false;

                doorOptionsMenu.Visible =
                    true;
            };

        doorListMenu.Add(
            doorItem
        );
    }

    buildingMenu.Visible =
        false;

    doorListMenu.Visible =
        true;
}
    /// <summary>
    /// Newtonsoft sets only the fields present in the JSON, so entries without Building, Radius or
    /// Locked keep the defaults "None", 7 and true.
    /// </summary>
    class DoorData
    {
        public string Name;
        /// <summary>
        /// The model hash as a decimal string, parsed back by TryFindDoor.
        /// </summary>
        public string Model;
        public string Building =
        "None";
        public int Group;
        public float X;
        public float Y;
        public float Z;
        public float RotX;
        public float RotY;
        public float RotZ;

        [JsonIgnore]
        public Prop Door;
        public float Radius = 7f;

        public bool Locked = true;
    }

    /// <summary>
    /// Identified only by name; DoorData.Building stores this same string.
    /// </summary>
    class BuildingData
{
    public string Name;
}

    class IniFile
    {
        string path;

        public IniFile(string iniPath)
        {
            path = iniPath;
        }

        /// <summary>
        /// The section argument is ignored: the first line anywhere whose trimmed text starts with
        /// "key=" (case-insensitive) wins. For example, "MenuKey = F7" does not match because of
        /// the space before '=', so the default is returned. The file is reread on each call.
        /// </summary>
        public string Read(string section, string key, string defaultValue)
        {
            if (!File.Exists(path))
                return defaultValue;

            var lines = File.ReadAllLines(path);
            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring(key.Length + 1).Trim();
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Creates the folder, then writes both key bindings under a [KEYBINDS] header.
        /// </summary>
        public void WriteDefault()
        {
            // Only create if missing
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(@"scripts\DoorGateLock");
                File.WriteAllText(path, "[KEYBINDS]\r\nMenuKey=F6\r\nToggleKey=E");
            }
        }
    }
}
