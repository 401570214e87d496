using System;
using UnityEngine;

/// <summary>
/// Event properties for the MenuChanged event 
/// </summary>
public class MenuChangedEventArgs : System.EventArgs
{
    /// <summary>
    /// Properties refering to the new Node used by the menuManager
    /// </summary>
    public readonly DataNode NewNode;

    /// <summary>
    /// Properties refering to the previous node used by the menuManager
    /// </summary>
    public readonly DataNode PreviousNode;

    /// <summary>
    /// Both nodes are fixed at construction. Either one may be null if the caller passes null.
    /// </summary>
    public MenuChangedEventArgs(DataNode pNew, DataNode pPrevious)
    {
        NewNode = pNew;
        PreviousNode = pPrevious;
    }
}
