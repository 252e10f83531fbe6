/*
 * Callback delegate types for button events, plus a button interface that extends the pooling
 * contract with hit testing, input handlers, positioning, selection, visibility, depth and
 * destruction.
 */
using UnityEngine;
using Vectrosity;

#region Delegates
public delegate void ClickDelegate(MTSButton button);
public delegate void DragDelegate(MTSButton button, Vector2 delta);
/// <summary>
/// Unlike the other delegates, a resize callback returns a bool to its caller.
/// </summary>
public delegate bool ResizeDelegate(MTSButton button, float size);
public delegate void OnOverOutDelegate(MTSButton button, bool over);
public delegate void DoubleClickDelegate(MTSButton button);
public delegate void SliderDelegate(MTSButton button, float percentage);
public delegate void DestroyDelegate(MTSButton button);
#endregion

public interface IMTSButton : IPoolableInit
{
    bool	isHit(Vector2 point);
    bool	handleClick();
    bool	handleDrag(Vector2 delta);
    bool	handleDoubleClick();
    void	SetPosition(Vector2 position, bool draw = true);
    void	SetDeltaPosition(Vector2 position);
    void    SetSelected(bool selected);
    /// <summary>
    /// The WatchedBool is passed by reference rather than by value.
    /// </summary>
    void    SetSelectedWatched(ref WatchedBool watch_selected);
    void    Show();
    void    Hide();
    /// <summary>
    /// When the argument is omitted, removeFromList defaults to true.
    /// </summary>
    void    DestroyButton(bool removeFromList = true);
    int     getDepth();
    float   getDiameter();
}
