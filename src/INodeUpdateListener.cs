// Told by the world manager whenever the set of visible quadtree tiles changes (ZoneModule rebuilds its buffers).
using System.Collections.Generic;

public interface INodeUpdateListener
{
    void UpdateActiveNodes(List<string> activeTiles);
}
