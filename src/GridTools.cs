/*
 * Tools that work on the Grid's tile bytes: a timing loop, a white-noise image writer, a
 * byte-to-channel mapping and a coroutine that scans the map and writes correction layers as PNG
 * images. The coroutine reads tiles only through grid.GetTileByte and never changes the grid; each
 * pass writes its own texture and is switched on by fixWater, fixWidenHills or fixSingleHills.
 * Passes yield every batchCount tiles so the game keeps running, and images go to a TestImages
 * folder one level above Application.dataPath.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Brinetor
{
    public class GridTools : MonoBehaviour
    {
        public Grid grid;
        public bool fixWater;
        public bool fixWidenHills;
        public bool fixSingleHills;

        /// <summary>
        /// Times 1000 calls of GetTileByte with index 0 and prints the milliseconds; the outer loop
        /// runs once.
        /// </summary>
        public void StressTest()
        {
            var sw = new Stopwatch();
            sw.Start();

            for (int i = 0; i < 1; i++)
            {
                for (int x = 0; x < 1000; x++)
                {
                    grid.GetTileByte(i);
                }
            }

            sw.Stop();
            print("tiles " + sw.ElapsedMilliseconds);
        }

        public void MakeWhiteNoise()
        {
           // R8 keeps one channel, so only the red part of each colour is stored; values fall
           // between 0 and 0.5.
           var tex = new Texture2D(8192, 4096, TextureFormat.R8, false);
           tex.minimumMipmapLevel = 0;

            // Fills all 8192 x 4096 pixels one SetPixel call at a time before a single encode.
            for (int x = 0; x < tex.width; x++)
            {
                for (int z = 0; z < tex.height; z++)
                {
                    float val = Random.value * 0.5f;
                    tex.SetPixel(x, z, new Color(val, val, val));
                }
            }
         
            var bytes = tex.EncodeToPNG();

            // The folder is created on first use and the file is overwritten on each run.
            var dirPath = Application.dataPath + "/../TestImages/";
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            File.WriteAllBytes(dirPath + "whiteNoise.png", bytes);
        }

        /// <summary>
        /// Maps a tile byte to a colour channel and a mask index: bytes 0 and 11 give index -1 with
        /// red, 1 to 3 give index 0 with red, green, blue, 4 to 6 give index 1 with red, green,
        /// blue, 7, 9 and 12 give index 2 with red, green, blue, and 8 gives index 1 with red.
        /// </summary>
        public Color PackIntToColor(byte num, out int maskIndex)
        {
            maskIndex = 0;
            if (num == 0)
            {
                maskIndex = -1;
                return Color.red;
            }
            if (num == 1)
            {
                maskIndex = 0;
                return Color.red;
            }
            if (num == 2)
            {
                maskIndex = 0;
                return Color.green;
            }
            if (num == 3)
            {
                maskIndex = 0;
                return Color.blue;
            }
            if (num == 4)
            {
                maskIndex = 1;
                return Color.red;
            }
            if (num == 5)
            {
                maskIndex = 1;
                return Color.green;
            }
            if (num == 6)
            {
                maskIndex = 1;
                return Color.blue;
            }
            if (num == 7)
            {
                maskIndex = 2;
                return Color.red;
            }
            if (num == 8)
            {
                maskIndex = 1;
                return Color.red;
            }
            if (num == 9)
            {
                maskIndex = 2;
                return Color.green;
            }
            if (num == 11)
            {
                maskIndex = -1;
                return Color.red;
            }
            if (num == 12)
            {
                maskIndex = 2;
                return Color.blue;
            }
            // Any other byte, such as 10 or 13 and up, logs a message and returns black with
            // maskIndex left at 0.
            print("mask index overflow");
            return Color.black;
        }

     
        public void FixFilter()
        {
            StartCoroutine(RoutineFix());
        }

        /// <summary>
        /// Tiles processed between yields; the same counter carries across passes.
        /// </summary>
        int batchCount = 1000000;
        IEnumerator RoutineFix()
        {
            yield return new WaitForSeconds(1);

            print("Starting filter water");
            // Pixels outside a pass's loop range keep whatever the new texture started with.
            var fixedWater = new Texture2D(Grid.mapWidth, Grid.mapHeight);

            int batch = 0;
            int pixWaters = 0;
            int pixRivers = 0;

            Color transpa = new Color(0,0,0, 0);

            //fixed one pix waters
            if (fixWater)
            {
                // Starts and stops one tile in from the border so every neighbour lookup stays on
                // the map.
                for (int x = 1; x < Grid.mapWidth - 1; x++)
                {
                    for (int z = 1; z < Grid.mapHeight - 1; z++)
                    {
                        batch++;
                        if (batch >= batchCount)
                        {
                            // Progress is the column's share of the map width: x = 300 with a
                            // width of 1200 prints 25%.
                            print("Erasing single water tiles: " + Mathf.FloorToInt((float)x / Grid.mapWidth * 100f) + "%");
                            batch = 0;
                            yield return null;
                        }

                        bool free = false;
                        // A byte-0 tile with at least one byte-0 tile among its eight neighbours
                        // is written in the first biome's data colour; an isolated one becomes
                        // transparent and is counted.
                        if (grid.GetTileByte(x, z) == 0)  // blue
                        {
                            for (int xx = -1; xx < 2; xx++)
                            {
                                for (int zz = -1; zz < 2; zz++)
                                {
                                    if (xx == 0 && zz == 0) continue;

                                    if (grid.GetTileByte(x + xx, z + zz) == 0)
                                    {
                                        free = true;
                                    }
                                }
                            }

                            if (free)
                            {
                                fixedWater.SetPixel(x, z, grid.biomes[0].dataColor);
                            }

                            //delete the pix
                            else
                            {
                                fixedWater.SetPixel(x, z, transpa);
                                pixWaters++;
                            }
                        }

                        else
                        {
                            // Tiles with any other byte are transparent, so the image holds only
                            // the kept byte-0 tiles.
                            fixedWater.SetPixel(x, z, transpa);
                        }
                    }
                }
            }

            //widen rivers
            if (fixWater)
            {
                // Looks at each 2 x 2 block with (x, z) at its lower left; stopping two short of
                // the edge keeps x + 1 and z + 1 on the map.
                for (int x = 1; x < Grid.mapWidth - 2; x++)
                {
                    for (int z = 1; z < Grid.mapHeight - 2; z++)
                    {
                        batch++;
                        if (batch >= batchCount)
                        {
                            print("Widening rivers: " + Mathf.FloorToInt((float)x / Grid.mapWidth * 100f) + "%");
                            batch = 0;
                            yield return null;
                        }

                        // When byte 0 touches only diagonally, lower left to upper right, the
                        // lower-right tile is painted so the two share an edge: 0 at (5, 5) and
                        // (6, 6) with other bytes at (6, 5) and (5, 6) paints (6, 5).
                        if (grid.GetTileByte(x, z) == 0 && grid.GetTileByte(x + 1, z + 1) == 0 && grid.GetTileByte(x + 1, z) != 0 && grid.GetTileByte(x, z + 1) != 0)
                        {
                            //save new blue
                            fixedWater.SetPixel(x + 1, z, grid.biomes[0].dataColor);
                            pixRivers++;
                        }

                        // The mirrored case, upper left to lower right, paints the lower-left tile
                        // (x, z).
                        if (grid.GetTileByte(x + 1, z) == 0 && grid.GetTileByte(x, z + 1) == 0 && grid.GetTileByte(x, z)  != 0 && grid.GetTileByte(x + 1, z + 1) != 0)
                        {
                            //save new blue
                            fixedWater.SetPixel(x , z, grid.biomes[0].dataColor);
                            pixRivers++;
                        }
                    }
                }
            }

            var fixedHills = new Texture2D(Grid.mapWidth, Grid.mapHeight);
            batch = 0;

            //erase hills
            if (fixWidenHills)
            {
                // Clears the whole hill image first, so pixels the next pass skips end up
                // transparent.
                for (int x = 0; x < Grid.mapWidth; x++)
                {
                    for (int z = 0; z < Grid.mapHeight; z++)
                    {
                        batch++;
                        if (batch >= batchCount)
                        {
                            print("Processing hill tiles pass1: " + Mathf.FloorToInt((float)x / Grid.mapWidth * 100f) + "%");
                            batch = 0;
                            yield return null;
                        }
                        fixedHills.SetPixel(x, z, transpa);
                    }
                }
            }

            batch = 0;
            var adding = grid.biomes[7].dataColor;
            // SetPixels takes nine colours for a 3 x 3 block.
            var eraser = new Color[] { adding, adding, adding, adding, adding, adding, adding, adding, adding };
            if (fixWidenHills)
            {
                // Starting at 3 and stopping 4 short of each edge keeps the 3 x 3 block around x
                // and z on the texture.
                for (int x = 3; x < Grid.mapWidth - 4; x++)
                {
                    for (int z = 3; z < Grid.mapHeight - 4; z++)
                    {
                        batch++;
                        if (batch >= batchCount)
                        {
                            print("Processing hill tiles pass2: " + Mathf.FloorToInt((float)x / Grid.mapWidth * 100f) + "%");
                            batch = 0;
                            yield return null;
                        }

                        // Every tile of byte 0 or 9 stamps a 3 x 3 block of the eighth biome's
                        // data colour centred on itself.
                        if (grid.GetTileByte(x, z) == 0 || grid.GetTileByte(x, z) == 9)
                        {
                            fixedHills.SetPixels(x - 1, z - 1, 3, 3, eraser);
                        }
                    }
                }
            }

            var fixedSingleHills = new Texture2D(Grid.mapWidth, Grid.mapHeight);
            int pixHills = 0;

            if (fixSingleHills)
            {
                // The five-tile margin keeps the 5 x 5 window, two tiles each way, on the map.
                for (int x = 5; x < Grid.mapWidth - 5; x++)
                {
                    for (int z = 5; z < Grid.mapHeight - 5; z++)
                    {
                        // The pixel is cleared before the check unless an earlier neighbour has
                        // already written magenta at this position.
                        if (fixedSingleHills.GetPixel(x, z) != Color.magenta) fixedSingleHills.SetPixel(x, z, transpa);

                        // batch is not reset before this pass, so it continues from the hill
                        // passes.
                        batch++;
                        if (batch >= batchCount)
                        {
                            print("Erasing single hill tiles: " + Mathf.FloorToInt((float)x / Grid.mapWidth * 100f) + "%");
                            batch = 0;
                            yield return null;
                        }

                        int connections = 0;

                        // For each byte-7 tile, counts tiles of byte 6 or 7 in the 5 x 5 window
                        // including itself: a byte-7 tile with two byte-6 neighbours has 3.
                        if (grid.GetTileByte(x, z) == 7)
                        {
                            for (int xx = -2; xx < 3; xx++)
                            {
                                for (int zz = -2; zz < 3; zz++)
                                {
                                    if ((grid.GetTileByte(x + xx, z + zz) == 7 || grid.GetTileByte(x + xx, z + zz) == 6) )
                                    {
                                        connections++;
                                    }
                                }
                            }

                            // With fewer than 5, every byte-7 tile in the window is marked
                            // magenta; pixHills counts each mark, so a tile marked from several
                            // centres counts more than once.
                            if (connections < 5)
                            {
                                for (int xx = -2; xx < 3; xx++)
                                {
                                    for (int zz = -2; zz < 3; zz++)
                                    {
                                        if (grid.GetTileByte(x + xx, z + zz) == 7)
                                        {
                                            fixedSingleHills.SetPixel(x + xx, z + zz, Color.magenta);
                                            pixHills++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Totals are printed even for passes that were switched off, where they stay 0.
            print(string.Format("Fixed {0} singl water pixels.", pixWaters));
            print(string.Format("Widened {0} rivers.", pixRivers));
            print(string.Format("Fixed {0} hills.", pixHills));

            print("Saving fixed map.");
            var dirPath = Application.dataPath + "/../TestImages/";
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // All three textures are encoded, but only the enabled passes' images are written,
            // each overwriting any file of the same name.
            var bytes = fixedWater.EncodeToPNG();
            if (fixWater)
            {
                File.WriteAllBytes(dirPath + "fixedWater.png", bytes);
            }

            var bytes2 = fixedHills.EncodeToPNG();
            if (fixWidenHills)
            {
                File.WriteAllBytes(dirPath + "fixedHills.png", bytes2);
            }

            var bytes3 = fixedSingleHills.EncodeToPNG();
            if (fixSingleHills)
            {
                File.WriteAllBytes(dirPath + "fixedSingleHills.png", bytes3);
            }

            print("Finished fix");

        }


    }
}
