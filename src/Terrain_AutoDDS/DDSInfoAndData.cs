// A DDS image as DDSHandler reads it: size and format from the header, then the raw data of the whole mip chain.
using UnityEngine;

namespace Terrain_AutoDDS
{
    public class DDSInfoAndData
    {
        public int width;
        public int height;
        public TextureFormat format;
        // Everything after the 128-byte header, as Texture2D.LoadRawTextureData takes it.
        public byte[] imageDataBytes;
    }
}
