/*
 * Keyboard- and pad-driven menu of adjustable items that persist to PlayerPrefs and can nest
 * submenus. Each Item loads its saved value when it is constructed. Update reads the input axes
 * with edge detection, changes the selected item and calls ChangeValue, which runs the item's
 * callback and then saves. Opening a submenu stores it in CurrentSubMenu and sets its ParentMenu;
 * after that, Update and OnGUI hand off to the submenu until Back or Cancel clears the parent's
 * CurrentSubMenu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;

public class OptionMenu
{
    public enum ItemType
    {
        Float,
        Bool,
        List,
        Submenu
    }

    /// <summary>
    /// One menu row. Which fields matter depends on Type, and Submenu-typed rows serve as plain
    /// actions when Submenu is null.
    /// </summary>
    public class Item
    {
        public delegate void Update(Item Cur);

        public string Name;

        public ItemType Type = ItemType.Float;

        /// <summary>
        /// Current value of a Float item; it changes by 3 units per second while left or right is
        /// held.
        /// </summary>
        public float Value;

        public float DefaultValue;

        /// <summary>
        /// Selects the display mapping in OnGUI: audio values show as Value*2.5+50, others as
        /// Value*2.5+25.
        /// </summary>
        public bool IsAudioValue;

        // Set if type == Bool or type == List, index in Choices
        public int Index;

        public int DefaultIndex;

        // Available options for ItemType.List
        public List<string> Choices;

        // Set if type == Submenu
        public OptionMenu Submenu;

        // Called when the item is changed
        public Update UpFunc;

        /// <summary>
        /// The saved float is read here but the callback is not run, so the setting takes effect
        /// only once ChangeValue is called.
        /// </summary>
        public Item(string InName, float InValue, bool InIsAudioValue, Update InUpFunc = null)
        {
            Name = InName;
            Type = ItemType.Float;
            Value = PlayerPrefs.GetFloat(GetSaveName(), InValue);
            IsAudioValue = InIsAudioValue;
            DefaultValue = InValue;
            UpFunc = InUpFunc;
        }

        public Item(string InName, OptionMenu InSubmenu)
        {
            Name = InName;
            Type = ItemType.Submenu;
            Submenu = InSubmenu;
        }

        /// <summary>
        /// Used by ItemAction, which fills in the fields itself.
        /// </summary>
        public Item()
        {
        }

        public Item(string InName, bool IsOn, Update InUpFunc = null)
        {
            Name = InName;
            Type = ItemType.Bool;
            // Bools are stored as index 0 or 1, the same int key format that lists use.
            DefaultIndex = IsOn ? 1 : 0;
            Index = PlayerPrefs.GetInt(GetSaveName(), DefaultIndex);
            UpFunc = InUpFunc;
        }

        public Item(string InName, List<string> InChoices, int Default, Update InUpFunc)
        {
            Name = InName;
            Type = ItemType.List;
            DefaultIndex = Default;
            Index = PlayerPrefs.GetInt(GetSaveName(), DefaultIndex);
            Choices = InChoices;
            UpFunc = InUpFunc;
        }

        /// <summary>
        /// The key depends only on Name, so two items with the same name share one stored value.
        /// </summary>
        public string GetSaveName()
        {
            return "Option_" + Name;
        }

        public void ChangeValue()
        {
            // Without a callback nothing is saved either, because the save sits inside this check.
            if (UpFunc != null)
            {
                // We can not call UpdateFunc for submenu during ChangeValue, as we need to trigger it on user input instead of the rendering update.
                // Thus, the action for submenu and quit should call straight the delegate.
                if (Type != ItemType.Submenu)
                {
                    UpFunc(this);
                }

                // Saving happens after the callback, so any clamping the callback applies is what
                // gets stored; a Music value pushed to 21 is saved as 20.
                switch (Type)
                {
                    case ItemType.Float:
                        PlayerPrefs.SetFloat(GetSaveName(), Value);
                        break;
                    case ItemType.Bool:
                        PlayerPrefs.SetInt(GetSaveName(), Index);
                        break;
                    case ItemType.List:
                        PlayerPrefs.SetInt(GetSaveName(), Index);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the defaults back through ChangeValue, so they are applied and saved in one step.
        /// </summary>
        public void Reset()
        {
            Value = DefaultValue;
            Index = DefaultIndex;
            ChangeValue();
        }

        /// <summary>
        /// An action is a Submenu-typed item with no submenu. Fire in Update calls its callback
        /// directly, while ChangeValue neither calls nor saves it.
        /// </summary>
        public static Item ItemAction(string InName, Update InUpFunc)
        {
            Item I = new Item();
            I.Name = InName;
            I.Type = ItemType.Submenu;
            I.UpFunc = InUpFunc;
            return I;
        }
    }

    /// <summary>
    /// Fraction of screen height at which the menu's top is placed.
    /// </summary>
    public float YPercent = 0.5f;

    /// <summary>
    /// Height in pixels of the background box drawn behind the items.
    /// </summary>
    public float Height = 240;

    List<Item> Items = new List<Item>();

    int SelectedItem = 0;

    bool LastUp = false;
    bool LastDown = false;
    bool LastLeft = false;
    bool LastRight = false;
    /// <summary>
    /// Fire and Cancel start as already pressed, so a menu that has not run Update yet ignores a
    /// press on its first run.
    /// </summary>
    bool LastFire = true;
    bool LastCancel = true;

    /// <summary>
    /// Sizes of consecutive item groups; OnGUI adds a 30 pixel gap after each group.
    /// </summary>
    List<int> Groups = new List<int>();

    /// <summary>
    /// Set by the parent when this menu is opened, and used to close this menu by clearing the
    /// parent's CurrentSubMenu.
    /// </summary>
    OptionMenu ParentMenu;
    OptionMenu CurrentSubMenu;

    public void AddItem(Item NewItem)
    {
        Items.Add(NewItem);
    }

    /// <summary>
    /// Runs every item's callback and save, which applies the currently held values to the game.
    /// </summary>
    public void ApplyChanges()
    {
        for (int ItemIndex = 0; ItemIndex < Items.Count; ++ItemIndex)
        {
            Item Cur = Items[ItemIndex];
            if (Cur == null)
            {
                continue;
            }
            Cur.ChangeValue();
        }
    }

    public void ResetOptionsToDefault()
    {
        for (int ItemIndex = 0; ItemIndex < Items.Count; ++ItemIndex)
        {
            Item Cur = Items[ItemIndex];
            if (Cur == null)
            {
                continue;
            }
            // Action items are reset too, but ChangeValue skips their callbacks, so the Reset to
            // default action does not run itself again.
            Cur.Reset();
        }
    }

    /// <summary>
    /// Hands control back to the parent on the next Update and OnGUI; a root menu has no parent and
    /// nothing changes.
    /// </summary>
    public void GoBack()
    {
        if (ParentMenu != null)
        {
            ParentMenu.CurrentSubMenu = null;
        }
    }

    public static OptionMenu ConstructOptionMenu(float InYPercent = 0.5f)
    {
        OptionMenu OptionSubMenu = new OptionMenu();
        OptionSubMenu.AddItem(new Item("Enable Music", true, delegate(Item Cur)
        {
            // Set music on or off
            if (PortalManager.Instance)
            {
                PortalManager.Instance.SetEnableMusic(Cur.Index > 0);
            }
        }));
        // Audio volumes are clamped to -20..20, which OnGUI shows as 0..100. The clamp applies
        // even when no PortalManager exists.
        OptionSubMenu.AddItem(new Item("Music", 0.0f, true, delegate(Item Cur)
        {
            // Set music volume
            Cur.Value = Mathf.Clamp(Cur.Value, -20.0f, 20.0f);
            if (PortalManager.Instance)
            {
                PortalManager.Instance.UpdateMusicVolume(Cur.Value);
            }
        }));
        OptionSubMenu.AddItem(new Item("Sfx", 0.0f, true, delegate(Item Cur)
        {
            // Set Sfx volume
            Cur.Value = Mathf.Clamp(Cur.Value, -20.0f, 20.0f);
            if (PortalManager.Instance)
            {
                PortalManager.Instance.UpdateSfxVolume(Cur.Value);
            }
        }));
        // When nothing is saved, the list starts on the current quality level. The callback sets
        // the level by its index in QualitySettings.
        OptionSubMenu.AddItem(new Item("Quality", new List<string> {"Fast", "Good", "Fantastic"}, QualitySettings.GetQualityLevel(),
            delegate(Item Cur)
            {
                // Set quality level
                QualitySettings.SetQualityLevel(Cur.Index);
                if (PortalManager.Instance)
                {
                    PortalManager.Instance.ResetPortalRecursion();
                }
            }));
        OptionSubMenu.AddItem(new Item("Filter", new List<string> {"Strokes", "FixedStrokes", "Noise", "FixedNoise"}, 0, delegate(Item Cur)
        {
            // Set post process filter
            if (PortalManager.Instance)
            {
                PortalManager.Instance.PostProcessMode = Cur.Index;
                PortalManager.Instance.UpdatePostProcessMode();
            }
        }));
        // View speeds are clamped to -10..30, which OnGUI shows as 0..100.
        OptionSubMenu.AddItem(new Item("Mouse Speed", 0.0f, false, delegate(Item Cur)
        {
            // Set mouse view speed
            Cur.Value = Mathf.Clamp(Cur.Value, -10.0f, 30.0f);
            if (PortalManager.Instance)
            {
                PortalManager.Instance.Controler.SetMouseViewSpeed(Cur.Value);
            }
        }));
        OptionSubMenu.AddItem(new Item("Pad Speed", 0.0f, false, delegate(Item Cur)
        {
            // Set pad view speed
            Cur.Value = Mathf.Clamp(Cur.Value, -10.0f, 30.0f);
            if (PortalManager.Instance)
            {
                PortalManager.Instance.Controler.SetPadViewSpeed(Cur.Value);
            }
        }));
        OptionSubMenu.AddItem(new Item("Invert X", false, delegate(Item Cur)
        {
            if (PortalManager.Instance)
            {
                PortalManager.Instance.Controler.InvertedX = Cur.Index > 0;
            }
        }));
        OptionSubMenu.AddItem(new Item("Invert Y", false, delegate(Item Cur)
        {
            if (PortalManager.Instance)
            {
                PortalManager.Instance.Controler.InvertedY = Cur.Index > 0;
            }
        }));
        OptionSubMenu.AddItem(new Item("Crosshair", true, delegate (Item Cur)
        {
            if (PortalManager.Instance)
            {
                PortalManager.Instance.Controler.ShowCrosshair = Cur.Index > 0;
            }
        }));
        OptionSubMenu.AddItem(Item.ItemAction("Reset to default", delegate(Item Cur)
        {
            OptionSubMenu.ResetOptionsToDefault();
        }));
        OptionSubMenu.AddItem(Item.ItemAction("Back", delegate (Item Cur)
        {
            OptionSubMenu.GoBack();
        }));
        // Groups of 3, 2, 5 and 1 put gaps before Quality, Mouse Speed, Reset to default and Back.
        OptionSubMenu.Groups.Add(3);
        OptionSubMenu.Groups.Add(2);
        OptionSubMenu.Groups.Add(5);
        OptionSubMenu.Groups.Add(1);
        OptionSubMenu.YPercent = InYPercent;
        return OptionSubMenu;
    }

    public void Reset()
    {
        SelectedItem = 0;
    }

    /// <summary>
    /// IntroMenu uses this to allow quitting only when no submenu is open.
    /// </summary>
    public bool CanQuit()
    {
        return CurrentSubMenu == null;
    }

    public virtual void Update()
    {
        // Input goes only to the deepest open menu. Meanwhile this menu keeps the Last states from
        // the last frame it handled.
        if (CurrentSubMenu != null)
        {
            CurrentSubMenu.Update();
            return;
        }

        float HorizontalInput = CrossPlatformInputManager.GetAxis("Horizontal");
        float VerticalInput = CrossPlatformInputManager.GetAxis("Vertical");
        // A negative vertical axis moves to the next item, which OnGUI draws lower down. The 0.1
        // dead zone ignores small stick drift.
        bool bUp = VerticalInput < -0.1f;
        bool bDown = VerticalInput > 0.1f;
        bool bLeft = HorizontalInput < -0.1f;
        bool bRight = HorizontalInput > 0.1f;
        bool bFire = CrossPlatformInputManager.GetButtonDown("Fire1");
        bool bCancel = CrossPlatformInputManager.GetButtonDown("Cancel");
        // Comparing with the previous frame's state moves one step per push instead of one step
        // every frame the input is held.
        if (bUp && !LastUp)
        {
            ++SelectedItem;
        }
        if (bDown && !LastDown)
        {
            --SelectedItem;
        }
        // Wraps the selection: with 5 items, -1 becomes 4 and 5 becomes 0.
        SelectedItem = (SelectedItem + Items.Count)%Items.Count;
        if (SelectedItem >= 0 && Items.Count > SelectedItem)
        {
            // Name value
            Item Cur = Items[SelectedItem];
            // Float items change continuously while the input is held, scaled by frame time, and
            // run their callback and save on every such frame.
            if (bLeft && Cur.Type == ItemType.Float)
            {
                Cur.Value -= 3.0f*Time.deltaTime;
                Cur.ChangeValue();
            }
            if (bLeft && !LastLeft)
            {
                switch (Cur.Type)
                {
                    case ItemType.Bool:
                        // Left and right both toggle a bool.
                        Cur.Index = Cur.Index > 0 ? 0 : 1;
                        break;
                    case ItemType.List:
                        --Cur.Index;
                        // Wraps the list index: with 3 choices, stepping left from 0 gives 2.
                        Cur.Index = (Cur.Index + Cur.Choices.Count)%Cur.Choices.Count;
                        break;
                }
                if (Cur.Type != ItemType.Submenu)
                {
                    Cur.ChangeValue();
                }
            }
            if (bRight && Cur.Type == ItemType.Float)
            {
                Cur.Value += 3.0f*Time.deltaTime;
                Cur.ChangeValue();
            }
            if (bRight && !LastRight)
            {
                switch (Cur.Type)
                {
                    case ItemType.Bool:
                        Cur.Index = Cur.Index > 0 ? 0 : 1;
                        break;
                    case ItemType.List:
                        ++Cur.Index;
                        Cur.Index = (Cur.Index + Cur.Choices.Count)%Cur.Choices.Count;
                        break;
                }
                if (Cur.Type != ItemType.Submenu)
                {
                    Cur.ChangeValue();
                }
            }
            if (bFire && !LastFire)
            {
                switch (Cur.Type)
                {
                    case ItemType.Submenu:
                        // A real submenu is opened and reset to its first item. An action item
                        // runs its callback here, the only place actions are triggered.
                        if (Cur.Submenu != null)
                        {
                            CurrentSubMenu = Cur.Submenu;
                            CurrentSubMenu.ParentMenu = this;
                            CurrentSubMenu.Reset();
                        }
                        else if (Cur.UpFunc != null)
                        {
                            Cur.UpFunc(Cur);
                        }
                        break;
                }
            }
            // Cancel closes this menu when it has a parent; the root menu ignores it here.
            if (bCancel && !LastCancel && ParentMenu != null)
            {
                ParentMenu.CurrentSubMenu = null;
            }
        }
        // Stored last, so the next frame's edge checks compare against this frame's input.
        LastUp = bUp;
        LastDown = bDown;
        LastLeft = bLeft;
        LastRight = bRight;
        LastFire = bFire;
        LastCancel = bCancel;
    }

    public virtual void OnGUI()
    {
        if (CurrentSubMenu != null)
        {
            CurrentSubMenu.OnGUI();
            return;
        }

        GUIStyle EditorTextStyle = GUI.skin.GetStyle("Label");
        EditorTextStyle.fontSize = 30;
        EditorTextStyle.alignment = TextAnchor.MiddleCenter;
        // Labels are 200 pixels wide. Centred items start 100 pixels left of screen centre, names
        // 70 pixels further left and values 70 pixels further right.
        float CenterPos = Screen.width*0.5f - 100.0f;
        float LowerPos = Screen.width*0.5f - 100.0f - 70.0f;
        float UpperPos = Screen.width*0.5f - 100.0f + 70.0f;
        // YPercent sets the top as a fraction of screen height.
        float PosY = Screen.height*YPercent - 50.0f;
        // The 400 pixel box is centred horizontally and starts 10 pixels above the first row.
        GUI.Box(new Rect(Screen.width*0.5f - 200.0f, PosY - 10.0f, 400.0f, Height), string.Empty);
        int CurrentGroup = 0;
        int CurrentGroupItems = 0;
        for (int ItemIndex = 0; ItemIndex < Items.Count; ++ItemIndex, PosY += 30, ++CurrentGroupItems)
        {
            // Check for group
            if (CurrentGroup < Groups.Count && CurrentGroupItems >= Groups[CurrentGroup])
            {
                PosY += 30;
                CurrentGroupItems = 0;
                ++CurrentGroup;
            }

            // Name value
            Item Cur = Items[ItemIndex];
            string ItemName = Cur.Name;
            if (ItemIndex == SelectedItem)
            {
                ItemName = "- " + ItemName + " -";
                // The selected label pulses in grey between 0.25 and 0.75, one cycle per second.
                float Value = 0.25f + Mathf.Abs(Time.time%1.0f - 0.5f);
                EditorTextStyle.normal.textColor = new Color(Value, Value, Value);
            }
            else
            {
                EditorTextStyle.normal.textColor = Color.black;
            }

            switch (Cur.Type)
            {
                case ItemType.Float:
                    GUI.Label(new Rect(LowerPos, PosY, 200.0f, 100.0f), ItemName);
                    // Maps stored values to a 0..100 display: an audio value of 0 shows 50.0, and
                    // a mouse speed of 0 shows 25.0.
                    float Val = Cur.IsAudioValue ? Cur.Value*2.5f + 50.0f : Cur.Value*2.5f + 25.0f;
                    GUI.Label(new Rect(UpperPos, PosY, 200.0f, 100.0f), Val.ToString("N1"));
                    break;
                case ItemType.Bool:
                    GUI.Label(new Rect(LowerPos, PosY, 200.0f, 100.0f), ItemName);
                    GUI.Label(new Rect(UpperPos, PosY, 200.0f, 100.0f), Cur.Index != 0 ? "On" : "Off");
                    break;
                case ItemType.List:
                    GUI.Label(new Rect(LowerPos, PosY, 200.0f, 100.0f), ItemName);
                    // When the index is out of range, only the name is drawn.
                    if (Cur.Choices != null && Cur.Index >= 0 && Cur.Index < Cur.Choices.Count)
                    {
                        GUI.Label(new Rect(UpperPos, PosY, 200.0f, 100.0f), Cur.Choices[Cur.Index]);
                    }
                    break;
                // Submenu and action items are drawn as a single centred label.
                default:
                    GUI.Label(new Rect(CenterPos, PosY, 200.0f, 100.0f), ItemName);
                    break;
            }
        }
    }
}
