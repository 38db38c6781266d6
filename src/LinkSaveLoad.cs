/*
 * Saves and restores the per-area link tables in one binary file named Links.bytes under
 * PathsAndDirs.DataPath(). Save copies each area's ground and water meeting points, eight links
 * and eight link costs into a serializable LinkContainer and writes it with BinaryFormatter. Load
 * reads the container back and copies the values onto the given areas by index. Both directions
 * map a null link to a cost of 0. Point must be serializable for BinaryFormatter to accept the
 * data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;


namespace Brinetor
{
    public class LinkSaveLoad
    {


        [System.Serializable]
        public class LinkContainer
        {

            [System.Serializable]
            public class LinkData
            {



                public Point groundMeeting;

                /// <summary>
                /// Fixed at eight slots to match the loops below; the water arrays follow the same
                /// layout.
                /// </summary>
                public Point[] groundLinks = new Point[8];


                public float[] groundLinkCosts = new float[8];


                public Point waterMeeting;

                public Point[] waterLinks = new Point[8];

                public float[] waterLinkCosts = new float[8];


            }


            public LinkData[] linkDatas;
            /// <summary>
            /// Leaves linkDatas null; deserialization fills it from the file.
            /// </summary>
            public LinkContainer() { }

            /// <summary>
            /// Produces one LinkData per area, in the same order as areas, which Load relies on to
            /// match entries back.
            /// </summary>
            public LinkContainer(Area[] areas)
            {

                linkDatas = new LinkData[areas.Length];

                for (int aii = 0; aii < areas.Length; aii++)
                {
                    Area area = areas[aii];

                    LinkData linkData = new LinkData();

                    linkData.groundMeeting = area.groundMeeting;

                    for (int n = 0; n < 8; n++)
                    {
                        // A null link stores cost 0, whatever the area held in that slot.
                        if (area.groundLinks[n] == null)
                        {
                            linkData.groundLinks[n] = null;
                            linkData.groundLinkCosts[n] = 0f;

                        }
                        else
                        {
                            linkData.groundLinks[n] = area.groundLinks[n];
                            linkData.groundLinkCosts[n] = area.groundLinkCosts[n];

                        }
                    }

                    linkData.waterMeeting = area.waterMeeting;

                    for (int n = 0; n < 8; n++)
                    {
                        if (area.waterLinks[n] == null)
                        {
                            linkData.waterLinks[n] = null;
                            linkData.waterLinkCosts[n] = 0f;

                        }
                        else
                        {
                            linkData.waterLinks[n] = area.waterLinks[n];
                            linkData.waterLinkCosts[n] = area.waterLinkCosts[n];

                        }
                    }

                    linkDatas[aii] = linkData;
                }


            }



        }









        public LinkSaveLoad() { }




        public void Save(Area[] areas)
        {







            LinkContainer container = new LinkContainer(areas);


            // FileMode.Create replaces any earlier file, so each save holds exactly the areas
            // passed in.
            using (Stream stream = File.Open(PathsAndDirs.DataPath() + "Links.bytes", FileMode.Create))
            {
                BinaryFormatter binFormatter = new BinaryFormatter();
                binFormatter.Serialize(stream, container);
                stream.Close();
            }


        }

        public void Load(Area[] areas)
        {
            FileStream file = null;
            // This open and close makes a missing or unreadable file throw here, before
            // deserialization starts.
            try { file = new FileStream(PathsAndDirs.DataPath() + "Links.bytes", FileMode.Open, FileAccess.Read); }
            finally { if (file != null) file.Close(); file?.Dispose(); }

            using (FileStream file1 = new FileStream(PathsAndDirs.DataPath() + "Links.bytes", FileMode.Open))
            {
                LinkContainer container = (LinkContainer)new BinaryFormatter().Deserialize(file1);





                // Areas are matched by saved position, so areas must be in the saved order and at
                // least as long as linkDatas. A longer areas array keeps its extra entries
                // untouched.
                for (int aii = 0; aii < container.linkDatas.Length; aii++)
                {


                    areas[aii].groundMeeting = container.linkDatas[aii].groundMeeting;

                    for (int n = 0; n < 8; n++)
                    {
                        // A null saved link clears the area's slot and zeroes its cost.
                        if (container.linkDatas[aii].groundLinks[n] == null)
                        {
                            areas[aii].groundLinks[n] = null;
                            areas[aii].groundLinkCosts[n] = 0f;

                        }
                        else
                        {
                            areas[aii].groundLinks[n] = container.linkDatas[aii].groundLinks[n];
                            areas[aii].groundLinkCosts[n] = container.linkDatas[aii].groundLinkCosts[n];

                        }
                    }
                    areas[aii].waterMeeting = container.linkDatas[aii].waterMeeting;

                    for (int n = 0; n < 8; n++)
                    {
                        if (container.linkDatas[aii].waterLinks[n] == null)
                        {
                            areas[aii].waterLinks[n] = null;
                            areas[aii].waterLinkCosts[n] = 0f;

                        }
                        else
                        {
                            areas[aii].waterLinks[n] = container.linkDatas[aii].waterLinks[n];
                            areas[aii].waterLinkCosts[n] = container.linkDatas[aii].waterLinkCosts[n];

                        }
                    }


                }

                file1.Dispose();
            }






        }


    }
}
