/*
 * Keeps one process-wide cache of bitmaps loaded from the resource "\Common\" folder and looks
 * them up by file name. ImageManager stores the bitmaps in m_ImageList in load order. It keeps a
 * separate name index, m_ImageArray, sorted by name, and each index entry holds its bitmap's
 * position in m_ImageList. AddImageItem loads a file only when its name is not yet indexed and the
 * file exists, and ImageIndex binary-searches the index. DataPool exposes a single shared
 * instance.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.IO;

namespace Calleno.MMICommon
{
    public class DataPool
    {
        /// <summary>
        /// Created by the static constructor before DataPool is first used, so every caller shares
        /// one cache.
        /// </summary>
        public static ImageManager ImagePool;

        static DataPool()
        {
            ImagePool = new ImageManager();
        }
    }
    public class ImageManager
    {
        public class ImageData
        {
            public string m_ImageName;
            public int m_ImageIndex;
        }
        /// <summary>
        /// Sorting and BinarySearch both use this comparer, which BinarySearch needs to give
        /// correct results.
        /// </summary>
        public class myNameCompare : IComparer<ImageData>
        {
            public int Compare(ImageData x, ImageData y)
            {
                return String.Compare(x.m_ImageName, y.m_ImageName);
            }
        }
        /// <summary>
        /// Only grows and never reorders m_ImageList here, so stored positions stay valid.
        /// </summary>
        private List<ImageData> m_ImageArray = new List<ImageData>();
        public List<Bitmap> m_ImageList = new List<Bitmap>();

        public ImageManager()
        {
        }

        public void AddImageItem(string ImageName)
        {
            // A name that is already loaded is skipped, so adding it twice keeps its first index.
            if (ImageIndex(ImageName) < 0)
            {
                FileInfo Imageinfo = new FileInfo(@Paths.Res.RePath("\\Common\\" + ImageName));
                // A missing file is ignored silently, and ImageIndex then returns -1 for that
                // name.
                if (Imageinfo.Exists)
                {  	
                    Bitmap tempBitmap = new Bitmap(@Paths.Res.RePath("\\Common\\" + ImageName));
                    m_ImageList.Add(tempBitmap);
                    ImageManager.ImageData tempItem = new ImageManager.ImageData();
                    tempItem.m_ImageName = ImageName;
                    // The third bitmap loaded gets index 2.
                    tempItem.m_ImageIndex = m_ImageList.Count - 1;
                    m_ImageArray.Add(tempItem);
                    myNameCompare tempCompare = new myNameCompare();
                    // Re-sorting after each insert keeps the name index ordered, as BinarySearch
                    // requires.
                    m_ImageArray.Sort(tempCompare);
                }
            }
        }
        public int ImageIndex(string ImageName)
        {
            int index;
            ImageData tempItem = new ImageData();
            tempItem.m_ImageName = ImageName;
            myNameCompare tempCompare = new myNameCompare();
            index = m_ImageArray.BinarySearch(0, m_ImageArray.Count, tempItem, tempCompare);
            if (index >= 0)
            {
                ImageData imageData = m_ImageArray[index];
                return imageData.m_ImageIndex;
            }   
            return -1;
        }
    }
}
