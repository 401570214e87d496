// Reads DDS files: the 4-byte magic "DDS ", the 124-byte DDS_HEADER, then the texture data.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Terrain_AutoDDS
{
    public static class DDSHandler
    {
        public const int cHeaderSize = 128;

        // Only the block-compressed formats DXT1 and DXT5 (FourCC) are known; a DX10 extended header is not.
        public static DDSInfoAndData ReadDDSInfoAndDataFromFile(string path)
        {
            byte[] lBytes = File.ReadAllBytes(path);
            if (lBytes.Length < cHeaderSize || Encoding.ASCII.GetString(lBytes, 0, 4) != "DDS ")
                throw new InvalidDataException(path + " is not a DDS file");

            DDSInfoAndData lResult = new DDSInfoAndData();
            // Little-endian DWORDs, offsets from the start of the file: dwHeight 12, dwWidth 16,
            // then the pixel format (at 76) with its dwFourCC at 84.
            lResult.height = BitConverter.ToInt32(lBytes, 12);
            lResult.width = BitConverter.ToInt32(lBytes, 16);
            string lFourCC = Encoding.ASCII.GetString(lBytes, 84, 4);
            switch (lFourCC)
            {
                case "DXT1":
                    lResult.format = TextureFormat.DXT1;
                    break;
                case "DXT5":
                    lResult.format = TextureFormat.DXT5;
                    break;
                default:
                    throw new NotSupportedException(path + ": DDS format " + lFourCC + " is not supported");
            }
            lResult.imageDataBytes = new byte[lBytes.Length - cHeaderSize];
            Array.Copy(lBytes, cHeaderSize, lResult.imageDataBytes, 0, lResult.imageDataBytes.Length);
            return lResult;
        }
    }
}
