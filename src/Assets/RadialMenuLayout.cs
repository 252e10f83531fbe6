using UnityEngine;
using System.Collections.Generic;

// A fabrication cell's pop-up menu: RadialLayout's placement under the
// MenuLayout type. SetButtons lays the buttons out and shows them at once.
public class RadialMenuLayout : RadialLayout
{
    public void SetButtons(List<MTSButton> menu_buttons)
    {
        List<List<MTSButton>> columns = new List<List<MTSButton>>();
        foreach (MTSButton button in menu_buttons)
        {
            columns.Add(new List<MTSButton> { button });
        }
        ShowMenu(transform.position, columns);
    }

    public override void Close()
    {
        DestroyMenuButtons();
    }
}
