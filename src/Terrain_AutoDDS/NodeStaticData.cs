// What the minmax index says about one quadtree node: its altitude range in metres and its tile files on disk.
namespace Terrain_AutoDDS
{
    public class NodeStaticData
    {
        public int minAltitude;
        public int maxAltitude;
        public string rgbPath;
        public string hPath;
        public bool rgbExistsOnDisk;
        public bool heightmapExistsOnDisk;
    }
}
