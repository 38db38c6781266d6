using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Brinetor;

namespace Example
{
    /// <summary>
    /// Writes data/Earth.bytes: a small biome map, serialized the way Grid.ReloadTileData writes it
    /// (BinaryFormatter of the byte[], tiles row-major as z * width + x). Grid.LoadData reads the file
    /// raw and Grid.offSet (27,0) skips the 27-byte header of that serialization.
    /// </summary>
    public static class MapMaker
    {
        public const int Width = 256;
        public const int Height = 128;

        /// <summary>The landing city: a disc of city tiles around this point.</summary>
        public static readonly Point City = new Point(128, 64);

        /// <summary>Hive nests, on land, away from the city.</summary>
        public static readonly Point[] Nests = { new Point(70, 40), new Point(190, 92), new Point(196, 36) };

        public static byte[] Tiles()
        {
            byte[] tiles = new byte[Width * Height];
            for (int z = 0; z < Height; z++)
            {
                for (int x = 0; x < Width; x++)
                {
                    tiles[z * Width + x] = (byte)TileAt(x, z);
                }
            }
            // Forest is tree with tree on its four sides, as the reload pass does it.
            byte[] copy = (byte[])tiles.Clone();
            for (int z = 1; z < Height - 1; z++)
            {
                for (int x = 1; x < Width - 1; x++)
                {
                    if (copy[z * Width + x] == (byte)Biome.BiomeType.tree
                        && copy[z * Width + x - 1] == (byte)Biome.BiomeType.tree
                        && copy[z * Width + x + 1] == (byte)Biome.BiomeType.tree
                        && copy[(z - 1) * Width + x] == (byte)Biome.BiomeType.tree
                        && copy[(z + 1) * Width + x] == (byte)Biome.BiomeType.tree)
                    {
                        tiles[z * Width + x] = (byte)Biome.BiomeType.forest;
                    }
                }
            }
            return tiles;
        }

        static Biome.BiomeType TileAt(int x, int z)
        {
            // An oval continent in the middle of the map, water around it.
            float dx = (x - 128) / 100f;
            float dz = (z - 64) / 52f;
            float r = (float)Math.Sqrt(dx * dx + dz * dz);
            if (r > 1.08f) return Biome.BiomeType.water;
            if (r > 1f) return Biome.BiomeType.shallowWater;
            // Polar rims of the continent.
            if (z < 20 || z > 108) return Biome.BiomeType.snow;
            // A lake north-west of the city, with a shallow rim.
            float lake = Dist(x, z, 104, 78);
            if (lake < 6) return Biome.BiomeType.water;
            if (lake < 8) return Biome.BiomeType.shallowWater;
            // The city.
            if (Dist(x, z, City.x, City.y) < 7) return Biome.BiomeType.city;
            // Hills and mountains to the east.
            float ridge = Dist(x, z, 160, 60);
            if (ridge < 6) return Biome.BiomeType.mountain;
            if (ridge < 13) return Biome.BiomeType.hill;
            // Woods south-west and north-east of the city.
            if (Dist(x, z, 112, 50) < 10 || Dist(x, z, 146, 80) < 8) return Biome.BiomeType.tree;
            // Scattered trees on a grid, desert and arid land in the west.
            if ((x * 7 + z * 13) % 37 == 0) return Biome.BiomeType.tree;
            if (x < 60) return Biome.BiomeType.desert;
            if (x < 75) return Biome.BiomeType.arid;
            return Biome.BiomeType.grass;
        }

        static float Dist(int x, int z, int cx, int cz)
        {
            return (float)Math.Sqrt((x - cx) * (x - cx) + (z - cz) * (z - cz));
        }

        /// <summary>
        /// Serializes the tiles as Grid's reload path does and checks the header length that
        /// Grid.offSet relies on.
        /// </summary>
        public static void Write(string path)
        {
            byte[] tiles = Tiles();
            byte[] bytes;
            using (MemoryStream s = new MemoryStream())
            {
                new BinaryFormatter().Serialize(s, tiles);
                bytes = s.ToArray();
            }
            int header = bytes.Length - tiles.Length - 1;
            if (header != 27)
            {
                throw new InvalidOperationException("BinaryFormatter header is " + header + " bytes, Grid.offSet expects 27");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            Console.WriteLine("Wrote " + path + ": " + Width + "x" + Height + " tiles, " + bytes.Length + " bytes (header " + header + ")");
        }
    }
}
