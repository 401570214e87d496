// One zone cut to one quadtree tile: its segments as point pairs (start, end) per list, its ident and colour index.
using System.Collections.Generic;
using UnityEngine;

public class WindowedZoneData
{
    public List<List<Vector3>> listOfSegList;
    public ushort identNumber;
    public int colorIndex;

    public WindowedZoneData(List<List<Vector3>> pListOfSegList, ushort pIdentNumber, int pColorIndex)
    {
        listOfSegList = pListOfSegList;
        identNumber = pIdentNumber;
        colorIndex = pColorIndex;
    }
}
