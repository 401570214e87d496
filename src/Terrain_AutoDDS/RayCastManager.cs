using UnityEngine;
using Unity.Jobs;
using Unity.Collections;


namespace Terrain_AutoDDS {
   /// <summary>
   /// Pairs a tile name with a two-element UV array. The default struct has a null array.
   /// </summary>
   public struct TileNameAndUV {
       public string name;
       public float[] uv;
       public TileNameAndUV(string n, float u, float v) {
           this.name = n;
           this.uv = new float[2];
           this.uv[0] = u;
           this.uv[1] = v;
       }
   }
   /// <summary>
   /// The segment of a ray that crosses one tile, given as start and end points in world space.
   /// </summary>
   public struct RaymarchingStruct {
      public GameObject tileGameObject;
      public Vector3 start;
      public Vector3 end;
      public RaymarchingStruct(GameObject tileGameObj, Vector3 startPoint, Vector3 endPoint) {
         tileGameObject = tileGameObj;
         start = startPoint;
         end = endPoint;
      }
      public override string ToString()
      {
         // Throws if tileGameObject is null, for example on a default-constructed struct.
         return tileGameObject.name + " in [ " + start.ToString() + "; "+ end.ToString()+ " ]";
      }
   }
   /// <summary>
   /// The point where a raymarch hit a tile, together with that tile.
   /// </summary>
   public struct RaymarchingResultStruct {
      public GameObject tileGameObject;
      public Vector3 point;
      public RaymarchingResultStruct(GameObject tileGameObj, Vector3 p) {
         tileGameObject = tileGameObj;
         point = p;
      }
      public override string ToString() {
         return tileGameObject.name + " @ " + point.ToString();
      }
   }
   //  We want to quickly find the raycast trajectory in which tiles are in order with pre-computed arrays
   // each line of terrain data corresponds to a spatially sorted list of terrain game objects for all tiles of that line
   //
   //  However, we need a method to find a tile name without having its data loaded
   // hence the use of the RasterCompactLODHandler and this of the TerrainBoundaries struct to infer the name of the terrain thanks to the quadcoordinates, that correspond to an image's pixel !
   public struct TerrainBoundaries {
      public int xmin;
      public int xmax;
      public int ymin;
      public int ymax;
      public int xTopLeft;
      public int yTopLeft;
      /// <summary>
      /// The parameter order is min x, max x, min y, max y, then the top-left corner, and it
      /// differs from the field names of the corner.
      /// </summary>
      public TerrainBoundaries(int xmin, int xmax, int ymin, int ymax, int tlxcoord, int tlycoord) {
         this.xmin = xmin;
         this.xmax = xmax;
         this.ymin = ymin;
         this.ymax = ymax;
         this.xTopLeft = tlxcoord;
         this.yTopLeft = tlycoord;
      }
      public override string ToString() {
         return xmin.ToString()+", "+xmax.ToString()+", "+ymin.ToString()+", "+ymax.ToString()+", "+xTopLeft.ToString()+", "+yTopLeft.ToString();
      }
   }
}
