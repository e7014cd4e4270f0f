using System.Collections.Generic;

/// <summary>
/// The Controls screen: one row per control with its keyboard and pad binding, then Back.
/// </summary>
public class ControlMenu : OptionMenu
{
    public static ControlMenu ConstructControlMenu(float InYPercent = 0.5f)
    {
        ControlMenu ControlSubMenu = new ControlMenu();
        ControlSubMenu.AddControl("Move", "W A S D / Left stick");
        ControlSubMenu.AddControl("Look", "Mouse / Right stick");
        ControlSubMenu.AddControl("Jump", "Space / Y");
        ControlSubMenu.AddControl("Pick, drop, activate", "Left click / A");
        ControlSubMenu.AddControl("Reset", "R / Left shift / X");
        ControlSubMenu.AddControl("Menu", "Escape / B");
        ControlSubMenu.AddItem(Item.ItemAction("Back", delegate (Item Cur)
        {
            ControlSubMenu.GoBack();
        }));
        ControlSubMenu.YPercent = InYPercent;
        return ControlSubMenu;
    }

    /// <summary>
    /// A one-choice list row: drawn as the control's name and its binding, and nothing to change.
    /// </summary>
    void AddControl(string InName, string Binding)
    {
        Item Control = new Item();
        Control.Name = InName;
        Control.Type = ItemType.List;
        Control.Choices = new List<string> { Binding };
        AddItem(Control);
    }
}
