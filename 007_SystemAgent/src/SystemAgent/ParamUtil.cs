/*
 * Loads a parameter file into memory as a header plus an array of 4-byte integer records, lets
 * callers read and change records by index, and writes both back to the same path. ParamLoadFile
 * must succeed before ParamGetValue, ParamPutValue or ParamSaveFile do anything, since all three
 * work on the static ParamBuffer it fills.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace SystemAgent
{
    public struct ParamHeader
    {
        public int Signature;
        public uint CRC;
        public uint NumOfRecord;
        public uint WriteCount;
        public uint ModifiedTime;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public char[] reserved;
    }

    class ParamUtil
    {
        static string m_ParamFilePath = "\\DiskC\\OpenCNC\\Data\\Param.dat";

        static byte[] HeaderBuffer;
        static byte[] ParamBuffer;

        public static bool ParamLoadFile()
        {
            if (!File.Exists(m_ParamFilePath))
                return false;

            ParamHeader paramhd = new ParamHeader();
            // The header buffer is sized by Marshal.SizeOf of ParamHeader, and that many bytes are
            // skipped before the records; only the first 20 bytes are decoded below.
            HeaderBuffer = new byte[Marshal.SizeOf(paramhd)];

            using (FileStream fileStream = new FileStream(m_ParamFilePath, FileMode.Open, FileAccess.Read))
            {
                fileStream.Read(HeaderBuffer, 0, HeaderBuffer.Length);
            }

            paramhd.Signature = BitConverter.ToInt32(HeaderBuffer, 0);
            paramhd.CRC = BitConverter.ToUInt32(HeaderBuffer, 4);
            paramhd.NumOfRecord = BitConverter.ToUInt32(HeaderBuffer, 8);
            paramhd.WriteCount = BitConverter.ToUInt32(HeaderBuffer, 12);
            paramhd.ModifiedTime = BitConverter.ToUInt32(HeaderBuffer, 16);

            // A file with a different signature is rejected and ParamBuffer is left as it was.
            if (paramhd.Signature != 0x28000040)
                return false;

            // Each record is a 4-byte integer, so 100 records need 400 bytes.
            ParamBuffer = new byte[paramhd.NumOfRecord * 4];

            using (FileStream fileStream = new FileStream(m_ParamFilePath, FileMode.Open, FileAccess.Read))
            {
                fileStream.Position = HeaderBuffer.Length;

                int total = ParamBuffer.Length;
                while (total > 0)
                {
                    // Each read continues where the previous one ended; a short file leaves the
                    // tail zeroed.
                    int lastRead = fileStream.Read(ParamBuffer, ParamBuffer.Length - total, total);
                    if (lastRead == 0)
                        break;
                    total -= lastRead;
                }
            }

            return true;
        }

        public static bool ParamSaveFile()
        {
            // The header bytes are written back as loaded, then the records; the file is
            // overwritten in place from the start.
            if (ParamBuffer == null || !File.Exists(m_ParamFilePath))
                return false;

            using (FileStream fileStream = new FileStream(m_ParamFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                fileStream.Write(HeaderBuffer, 0, HeaderBuffer.Length);
                fileStream.Write(ParamBuffer, 0, ParamBuffer.Length);
            }

            return true;

        }

        public static int ParamGetValue(int Index)
        {
            // Index 5 reads bytes 20 to 23; because the buffer length is a multiple of 4, any
            // offset below it has four full bytes. Before loading or past the end the result is 0,
            // the same as a stored 0.
            int offset = Index * 4;
            if (ParamBuffer != null && offset < ParamBuffer.Length)
                return BitConverter.ToInt32(ParamBuffer, offset);

            return 0;
        }

        public static bool ParamPutValue(int Index, int Value)
        {
            // Uses the same BitConverter byte order as ParamGetValue, so a put followed by a get
            // returns Value; the change stays in memory until ParamSaveFile.
            int offset = Index * 4;
            if (ParamBuffer == null || offset >= ParamBuffer.Length)
                return false;

            byte[] valBytes = BitConverter.GetBytes(Value);
            for (int i = 0; i < valBytes.Length; i++)
                ParamBuffer[offset + i] = valBytes[i];

            return true;
        }

    }
}
