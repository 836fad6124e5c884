/*
 * Captures the primary screen and saves it as a JPEG file. DoPrintScreen picks or checks the
 * target path, SaveScreenToFile turns the capture into an image, and GetScreenBitmapArray does the
 * capture through native GDI calls. It copies the screen into a 16-bit DIB section and wraps those
 * pixels in an in-memory BMP file. System.Drawing decodes that byte array and re-encodes it as
 * JPEG, and both public overloads report failure by returning null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class PrintScreen
    {
        /// <summary>
        /// Only these three fields are kept; GetScreenBitmapArray writes them by hand at byte
        /// offsets 0, 2 and 10 of a 14-byte array, so the reserved bytes 6 to 9 stay zero from
        /// array initialisation.
        /// </summary>
        private struct BITMAPFILEHEADER
        {
            public ushort bfType;
            public uint bfSize;
            public uint bfOffBits;
        };

        /// <summary>
        /// Marshalled with the default sequential layout to 40 bytes (nine four-byte fields and two
        /// two-byte fields, no padding). That is both the value put in biSize and the length copied
        /// after the 14-byte file header, and 14 + 40 gives the pixel offset of 54 used below.
        /// </summary>
        private struct BITMAPINFOHEADER
        {
            public Int32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public Int32 biCompression;
            public Int32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public UInt32 biClrUsed;
            public UInt32 biClrImportant;
        };

        private const Int32 BI_RGB = 0;
        private const UInt32 DIB_RGB_COLORS = 0;  //color table in RGBs
        const int PelsPerMeter = 2834;// pix per meter = 72 * 39.3700787;
        private const uint GPTR = 0x0040;    //zero pointer
        //ROP code
        private const UInt32 SRCCOPY = (UInt32)0x00CC0020; /* dest = source                   */

        [DllImport("coredll.dll", EntryPoint = "GetDC")]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll", EntryPoint = "CreateCompatibleDC")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll", EntryPoint = "LocalAlloc")]
        private static extern IntPtr LocalAlloc(uint flags, int cb);

        [DllImport("coredll.dll", EntryPoint = "LocalFree")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll", EntryPoint = "CreateDIBSection")]
        public static extern IntPtr CreateDIBSection(IntPtr hdc, IntPtr hdr, UInt32 iUsage,
            out IntPtr ppvBits, IntPtr hSection, UInt32 dwOffset);

        [DllImport("coredll.dll", EntryPoint = "SelectObject")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObj);

        [DllImport("coredll.dll", EntryPoint = "DeleteObject")]
        private static extern void DeleteObject(IntPtr hObj);

        [DllImport("coredll.dll", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll", EntryPoint = "DeleteDC")]
        private static extern void DeleteDC(IntPtr hDC);

        [DllImport("coredll.dll", EntryPoint = "BitBlt")]
        private static extern Int32 BitBlt(IntPtr hdcDest, Int32 nXDest, Int32 nYDest,
            Int32 nWidth, Int32 nHeight, IntPtr hdcSrc, Int32 nXSrc, Int32 nYSrc, UInt32 dwRop);

        [DllImport("coredll.dll", EntryPoint = "StretchBlt")]
        private static extern bool StretchBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidthDest,
          int nHeightDest, IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, uint dwRop);

        public PrintScreen()
        { }

        /// <summary>
        /// The file is named after the current local time in yyyyMMdd-HHmmss form inside
        /// Paths.Dir.PtrScr. Two captures within the same second get the same name, so the second
        /// returns null because the overload below will not overwrite.
        /// </summary>
        public string DoPrintScreen()
        {
            try
            {
                return DoPrintScreen
                    (Path.Combine(Paths.Dir.PtrScr,
                    DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".jpg"));
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns the given filename when the capture was written, and null when the file already
        /// exists, saving failed or any step threw. Disk.Dir.CheckAndCreate is called on the path
        /// from Disk.File.Path before anything is written.
        /// </summary>
        public string DoPrintScreen(string filename)
        {
            try
            {
                //store file
                string dir = Disk.File.Path(filename);
                Disk.Dir.CheckAndCreate(dir);
                // An existing file is never overwritten; the caller gets null instead.
                if (File.Exists(filename)) { return null; }
                int iResult = SaveScreenToFile(filename);
                if (iResult < 0)
                {
                    return null;
                }
                else
                {
                    return filename;
                }              
            }
            catch { return null; }
        }

        /// <summary>
        /// Returns 1 on success and -1 when capturing, decoding or saving throws; DoPrintScreen
        /// only tests for a negative result.
        /// </summary>
        private int SaveScreenToFile(string fileName)
        {
            try
            {
                byte[] bmArry = GetScreenBitmapArray();
                // The stream stays open until the Bitmap built from it has been saved and
                // disposed, since such a Bitmap may read from its stream while it is alive.
                using (Stream stream = new System.IO.MemoryStream(bmArry))
                {
                    //write to JPG file
                    Bitmap screenBmp = new Bitmap(stream);
                    screenBmp.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    screenBmp.Dispose();

                    stream.Close();
                }
            }
            catch
            { return -1; }
            return 1;
        }

        private byte[] GetScreenBitmapArray()
        {
            // hdcScreen is the whole-screen device context and hdcMem a memory context compatible
            // with it; the DIB section is selected into hdcMem as the drawing target.
            IntPtr hdcScreen, hdcMem;
            hdcScreen = GetDC(IntPtr.Zero);
            hdcMem = CreateCompatibleDC(hdcScreen);

            // Create and populate BITMAPINFOHEADER
            BITMAPINFOHEADER bih = new BITMAPINFOHEADER();
            bih.biSize = Marshal.SizeOf(bih);

            //使用為16bit, 否則影像有問題
            bih.biWidth = Screen.PrimaryScreen.Bounds.Width;
            bih.biHeight = Screen.PrimaryScreen.Bounds.Height;
            bih.biPlanes = 1;
            bih.biBitCount = 16;
            bih.biClrUsed = 0;
            bih.biClrImportant = 0;
            bih.biCompression = BI_RGB;

            // Pixel data size is width × height × bits per pixel / 8; for an 800 × 480 screen at
            // 16 bits this is 800 × 480 × 2 = 768000 bytes, and the finished buffer is 768054
            // bytes with the 54-byte header.
            int imageSize = bih.biHeight * bih.biWidth * bih.biBitCount / 8;
            bih.biSizeImage = imageSize;
            bih.biXPelsPerMeter = PelsPerMeter;
            bih.biYPelsPerMeter = PelsPerMeter;

            IntPtr pBits = IntPtr.Zero;
            // The header is copied into unmanaged memory because CreateDIBSection takes a pointer
            // to it; pBits receives the address of the section's pixel memory, which Marshal.Copy
            // reads after the blit.
            IntPtr hBitmap = LocalAlloc(GPTR, bih.biSize);
            Marshal.StructureToPtr(bih, hBitmap, false);
            IntPtr hDIBSection = CreateDIBSection(IntPtr.Zero, hBitmap, DIB_RGB_COLORS,
                out pBits, IntPtr.Zero, 0);
            // The header is read back from the same memory after CreateDIBSection, and this copy,
            // not bih, is what goes into the BMP output.
            BITMAPINFOHEADER newBIH = (BITMAPINFOHEADER)Marshal.PtrToStructure(hBitmap,
                typeof(BITMAPINFOHEADER));
            // sysObj keeps the object previously selected into hdcMem so it can be put back before
            // the DIB section is deleted.
            IntPtr sysObj = SelectObject(hdcMem, hDIBSection);

            // Source and destination sizes are equal, so StretchBlt copies the primary screen
            // pixel for pixel into the DIB section with SRCCOPY.
            StretchBlt(hdcMem, 0, 0, bih.biWidth, bih.biHeight, hdcScreen,
                0, 0, Screen.PrimaryScreen.Bounds.Width,
                Screen.PrimaryScreen.Bounds.Height, SRCCOPY);

            // convert to direct DIB
            byte[] bmpData = new byte[imageSize];
            Marshal.Copy(pBits, bmpData, 0, imageSize);

            // Create and populate BITMAPFILEHEADER
            BITMAPFILEHEADER bfh = new BITMAPFILEHEADER();
            bfh.bfSize = (uint)imageSize + 54;
            bfh.bfType = (ushort)0x4d42;
            bfh.bfOffBits = 54;
            int bfh_And_DataLength = 14;
            byte[] Arrbfh = new byte[bfh_And_DataLength];
            BitConverter.GetBytes(bfh.bfType).CopyTo(Arrbfh, 0);
            BitConverter.GetBytes(bfh.bfSize).CopyTo(Arrbfh, 2);
            BitConverter.GetBytes(bfh.bfOffBits).CopyTo(Arrbfh, 10);
            // Output layout: 14-byte file header at offset 0, 40-byte info header at 14, pixels
            // from 54 to the end.
            byte[] buffer = new byte[imageSize + bfh.bfOffBits];
            Arrbfh.CopyTo(buffer, 0);

            byte[] newBih = new byte[Marshal.SizeOf(bih)];
            // The re-read header is marshalled into a second temporary block and copied out as raw
            // bytes to get its exact 40-byte form, and that block is freed straight away.
            IntPtr hBitmap2 = LocalAlloc(GPTR, Marshal.SizeOf(bih));
            Marshal.StructureToPtr(newBIH, hBitmap2, false);
            Marshal.Copy(hBitmap2, newBih, 0, Marshal.SizeOf(bih));
            LocalFree(hBitmap2);
            newBih.CopyTo(buffer, bfh_And_DataLength);
            bmpData.CopyTo(buffer, (int)bfh.bfOffBits);

            // Reselecting the old object hands back the DIB section, which is then deleted; it has
            // to be deselected first because a GDI object still selected into a DC cannot be
            // deleted. The memory DC is deleted and the screen DC released after that.
            DeleteObject(SelectObject(hdcMem, sysObj));
            DeleteDC(hdcMem);
            ReleaseDC(IntPtr.Zero, hdcScreen);

            return buffer;
        }
    }
}
