/*
 * Moves acquisition sample data and measurement settings between files and UI values read and
 * written through OCBrowser.ComponentProperty. It handles three file kinds: tab-separated
 * multichannel sample files with '//' key=value headers, circle-test files whose CW and CCW blocks
 * are "G01" lines pairing two coordinate tables, and small XML settings files. Each saver has a
 * loader that parses the same layout back using fixed offsets and comma positions. The UI keeps
 * list selections as index strings, and the ChangeToValue and ChangeToCaption helpers convert
 * between those indices and the text stored in files. Callers set the public fields, notably
 * DataLength, NumberOfChannel and the two name lists, before saving or loading.
 */
namespace Oscillograph
{
    using System;
    using System.Collections;
    using System.IO;
    using Calleno.OpenCNC.Forms;

    /// <summary>
    /// Keeps no file handle between calls: each file method opens its own reader or writer and
    /// closes it before returning normally, so the methods can be called in any order once the
    /// public fields are set.
    /// </summary>
    public class CLoadandSave
    {
        /// <summary>
        /// Axis names in the order of the channel axis selector. AxisNameChangeToValue returns a
        /// position in this list, so the list must be filled before DataAcquisitionLoadFile, or
        /// every channel loads as index 0.
        /// </summary>
        public ArrayList Array_AxisName = new ArrayList();
        /// <summary>
        /// Written into the header of every text file this class saves. The loaders never read it
        /// back; they copy the SampleTime text into a caption instead.
        /// </summary>
        public int AcqSampleTime;
        /// <summary>
        /// Data type names in the order of the channel data-type selector; DataTypeChangeToValue
        /// returns a position in this list when a channel header is loaded.
        /// </summary>
        public ArrayList Array_DataType = new ArrayList();
        /// <summary>
        /// Samples per channel. In DataAcquisitionSaveTxtFile it is both the row count and the
        /// stride between channel blocks in the flat sample array; SaveSourceDataTxtFile uses it as
        /// the row count, and the OLS and ball-bar savers only write it in the header.
        /// </summary>
        public int DataLength;

        /// <summary>
        /// Number of channel blocks that come before the machine-position block in the flat sample
        /// array; also written as NumOfChannel. Example: with 2 and DataLength 100, position
        /// samples start at index 200.
        /// </summary>
        public int NumberOfChannel;

        /// <summary>
        /// Maps the two velocity display types to the sampling tag written after them in a channel
        /// header. Any other type, including Machine Position, gives an empty string, and the
        /// header line then ends in a bare comma.
        /// </summary>
        public string sampletype(string a)
        {
            string b = "";
            if (a == "Command Velocity")
            {
                b = "SamplingDataType=ServeCommand";
            }
            if (a == "Feedback Velocity")
            {
                b = "SamplingDataType=AbsoluterCounter";
            }
            return b;
        }

        /// <summary>
        /// Writes two header comment lines, one '//Channel' line per used channel, then DataLength
        /// rows of tab-separated values formatted to three decimals. An axis name of exactly "None"
        /// marks a channel as unused. The length parameter goes only into the header; the row count
        /// comes from DataLength. DataAcquisitionLoadFile reads this format back.
        /// </summary>
        public void DataAcquisitionSaveTxtFile(string FileName, string AxisName1, string DataType1, string AxisName2, string DataType2, string AxisName3, string DataType3, string AxisName4, string DataType4, string totaltime, int length, double[] sample, bool position)
        {
            int num2;
            // Creates the file or overwrites an existing one.
            StreamWriter writer = new StreamWriter(FileName);
            writer.WriteLine("//This is a title,to describe the objective of this data acquisiton.");
            // Only Length from this line is returned by the loader; SampleTime and TotalTime go to
            // UI fields, and NumOfChannel is not read back.
            writer.WriteLine("//SampleTime=" + this.AcqSampleTime + ",Length=" + length + ",TotalTime=" + totaltime +
                             ",NumOfChannel=" + this.NumberOfChannel);
            // Channel 0 is the machine-position column. Its axis name is taken from the first of
            // channels 1 to 4 whose trimmed name is not "None"; if all four are "None" the name is
            // left empty.
            if (position)
            {
                string str = "";
                if (AxisName1.Trim() != "None")
                {
                    str = AxisName1.Trim();
                }
                else if (AxisName2.Trim() != "None")
                {
                    str = AxisName2.Trim();
                }
                else if (AxisName3.Trim() != "None")
                {
                    str = AxisName3.Trim();
                }
                else if (AxisName4.Trim() != "None")
                {
                    str = AxisName4.Trim();
                }
                // The trailing semicolon stays part of the DisplayDataType value when loaded,
                // because that value runs to the end of the line when no comma follows.
                writer.WriteLine("//Channel No=0,AxisName=" + str + ",DisplayDataType=Machine Position;");
            }
            // Unused channels are skipped without renumbering, so each header keeps its fixed
            // number 1 to 4, and the loader uses that number to pick the UI slot.
            if (AxisName1 != "None")
            {
                writer.WriteLine("//Channel No=1,AxisName=" + AxisName1.Trim() + ",DisplayDataType=" + DataType1.Trim() +
                                 "," + this.sampletype(DataType1.Trim()));
            }
            if (AxisName2 != "None")
            {
                writer.WriteLine("//Channel No=2,AxisName=" + AxisName2.Trim() + ",DisplayDataType=" + DataType2.Trim() +
                                 "," + this.sampletype(DataType2.Trim()));
            }
            if (AxisName3 != "None")
            {
                writer.WriteLine("//Channel No=3,AxisName=" + AxisName3.Trim() + ",DisplayDataType=" + DataType3.Trim() +
                                 "," + this.sampletype(DataType3.Trim()));
            }
            if (AxisName4 != "None")
            {
                writer.WriteLine("//Channel No=4,AxisName=" + AxisName4.Trim() + ",DisplayDataType=" + DataType4.Trim() +
                                 "," + this.sampletype(DataType4.Trim()));
            }
            // Each row holds the position value first, if any, then the used channels in order 1
            // to 4. Every value is followed by a tab, so every row ends in a tab.
            for (int i = 0; i < this.DataLength; i++)
            {
                // num2 counts the used channels seen so far in this row and selects a block of the
                // flat array: block n spans n*DataLength to (n+1)*DataLength-1. It advances only
                // for used channels, so the blocks are packed with no gaps. Example: channels 1
                // and 3 used, DataLength 100, row 7 reads sample[7] and then sample[107].
                num2 = 0;
                string msg = "";
                if (position)
                {
                    // Position is read from the block after the NumberOfChannel channel blocks.
                    // With NumberOfChannel 2 and DataLength 100, row 7 reads sample[207], so the
                    // array must hold (NumberOfChannel+1)*DataLength values when position is true.
                    double num4 = sample[i + (this.NumberOfChannel*this.DataLength)];
                    msg = msg + num4.ToString("0.000") + '\t';
                }
                if (AxisName1 != "None")
                {
                    double num5 = sample[i + (num2*this.DataLength)];
                    msg = msg + num5.ToString("0.000") + '\t';
                    num2++;
                }
                if (AxisName2 != "None")
                {
                    double num6 = sample[i + (num2*this.DataLength)];
                    msg = msg + num6.ToString("0.000") + '\t';
                    num2++;
                }
                if (AxisName3 != "None")
                {
                    double num7 = sample[i + (num2*this.DataLength)];
                    msg = msg + num7.ToString("0.000") + '\t';
                    num2++;
                }
                if (AxisName4 != "None")
                {
                    // The fourth channel does not advance num2, because no block follows it.
                    double num8 = sample[i + (num2*this.DataLength)];
                    msg = msg + num8.ToString("0.000") + '\t';
                }
                writer.WriteLine(msg);
            }
            writer.Close();
        }

        /// <summary>
        /// Reads a file in the DataAcquisitionSaveTxtFile format. It sets the channel axis and
        /// data-type selectors and the time captions on Ocb (Ocb1 gets only the time caption) and
        /// returns length from the header. The samples come back as one flat array in the saver's
        /// layout: channel columns as consecutive blocks, then the position column. position is set
        /// true when a channel 0 header or position values are read; this method never sets it
        /// false.
        /// </summary>
        public double[] DataAcquisitionLoadFile(string file, OCBrowser Ocb, OCBrowser Ocb1, ref int length,
                                                ref bool position)
        {
            // One list per channel column, four at most. A row with more than four channel values,
            // or five when position is present, indexes past this array.
            var list = new ArrayList[4];
            for (int j = 0; j < 4; j++)
            {
                list[j] = new ArrayList();
            }
            var list2 = new ArrayList();
            var list3 = new ArrayList();
            for (int k = 0; k < 4; k++)
            {
                list[k].Clear();
            }
            list3.Clear();
            list2.Clear();
            // Resets all channel selectors to index 0 first, so a channel with no header line in
            // the file shows the first entry rather than a previous choice.
            Ocb.ComponentProperty["Channel1AxisName.Value"] = "0";
            Ocb.ComponentProperty["Channel2AxisName.Value"] = "0";
            Ocb.ComponentProperty["Channel3AxisName.Value"] = "0";
            Ocb.ComponentProperty["Channel4AxisName.Value"] = "0";
            Ocb.ComponentProperty["Channel1DataType.Value"] = "0";
            Ocb.ComponentProperty["Channel2DataType.Value"] = "0";
            Ocb.ComponentProperty["Channel3DataType.Value"] = "0";
            Ocb.ComponentProperty["Channel4DataType.Value"] = "0";
            var reader = new StreamReader(file);
            string str = "";
            var list4 = new ArrayList();
            // Reads every line into memory before parsing, so the reader is closed before any UI
            // property changes.
            while (str != null)
            {
                str = reader.ReadLine();
                if (str != null)
                {
                    list4.Add(str);
                }
            }
            reader.Close();
            for (int i = 0; i < list4.Count; i++)
            {
                string str2 = list4[i].ToString().Trim();
                // After trimming, every line must have at least two characters, because the first
                // two are taken without a length check. '//' lines are headers and all other lines
                // are data rows. A header line must also be at least twelve characters long for
                // the SampleTime test below.
                if (str2.Substring(0, 2) == "//")
                {
                    // Each key=value field is cut from just after the key to the next comma.
                    // Example: in "//SampleTime=5,Length=100,..." "SampleTime=" starts at 2, the
                    // value at 13 and the comma at 14, so Substring(13, 14-2-11) gives "5". The
                    // value must be followed by a comma; otherwise IndexOf gives -1 and the length
                    // goes negative.
                    if (str2.Substring(2, 10) == "SampleTime")
                    {
                        int startIndex = str2.IndexOf("SampleTime=");
                        if (startIndex >= 0)
                        {
                            int index = str2.IndexOf(',', startIndex);
                            // The sample time is shown as text on both browsers; AcqSampleTime is
                            // left unchanged.
                            Ocb.ComponentProperty["Lab_TimeBase.Caption"] = str2.Substring(startIndex + 11,
                                                                                           (index - startIndex) - 11);
                            Ocb1.ComponentProperty["Lab_TimeBase.Caption"] = str2.Substring(startIndex + 11,
                                                                                            (index - startIndex) - 11);
                        }
                        startIndex = str2.IndexOf("Length=");
                        if (startIndex >= 0)
                        {
                            int num5 = str2.IndexOf(',', startIndex);
                            // Becomes the caller's length. The returned array's block sizes come
                            // from the number of data rows, not from this value.
                            length = Convert.ToInt32(str2.Substring(startIndex + 7, (num5 - startIndex) - 7));
                        }
                        startIndex = str2.IndexOf("TotalTime=");
                        if (startIndex >= 0)
                        {
                            int num6 = str2.IndexOf(',', startIndex);
                            // TotalTime is stored into the Inp_DataLength input, not into length.
                            Ocb.ComponentProperty["Inp_DataLength.Value"] = str2.Substring(startIndex + 10,
                                                                                           (num6 - startIndex) - 10);
                        }
                    }

                    // This test runs independently of the SampleTime test, and both are checked on
                    // every header line.
                    if (str2.Substring(2, 7) == "Channel")
                    {
                        string str4 = "";
                        string str5 = "";
                        string str6 = "";
                        // No=, AxisName= and DisplayDataType= are found anywhere in the line, so
                        // their order inside a channel header does not matter. Missing keys leave
                        // their strings empty.
                        int num7 = str2.IndexOf("No=");
                        if (num7 >= 0)
                        {
                            int num8 = str2.IndexOf(',', num7);
                            str6 = str2.Substring(num7 + 3, (num8 - num7) - 3);
                        }
                        num7 = str2.IndexOf("AxisName=");
                        if (num7 >= 0)
                        {
                            int num9 = str2.IndexOf(',', num7);
                            str4 = str2.Substring(num7 + 9, (num9 - num7) - 9);
                        }
                        // DisplayDataType may be the last field, as on the channel 0 line, so when
                        // no comma follows the value runs to the end of the line. 0x10 is 16, the
                        // length of "DisplayDataType=".
                        num7 = str2.IndexOf("DisplayDataType=");
                        if (num7 >= 0)
                        {
                            int num10 = str2.IndexOf(',', num7);
                            if (num10 < 0)
                            {
                                num10 = str2.Length;
                            }
                            str5 = str2.Substring(num7 + 0x10, (num10 - num7) - 0x10);
                        }
                        // Channel 0 only marks the first data column as position; its axis and
                        // type are not applied to any selector.
                        if (str6 == "0")
                        {
                            position = true;
                        }
                        // Channel numbers 1 to 4 select the UI slot. Names and types become list
                        // positions through Array_AxisName and Array_DataType, and fall back to
                        // "0" when not found.
                        if (str6 == "1")
                        {
                            Ocb.ComponentProperty["Channel1AxisName.Value"] = this.AxisNameChangeToValue(str4,
                                                                                                         this.
                                                                                                             Array_AxisName);
                            Ocb.ComponentProperty["Channel1DataType.Value"] = this.DataTypeChangeToValue(str5,
                                                                                                         this.
                                                                                                             Array_DataType);
                        }
                        if (str6 == "2")
                        {
                            Ocb.ComponentProperty["Channel2AxisName.Value"] = this.AxisNameChangeToValue(str4,
                                                                                                         this.
                                                                                                             Array_AxisName);
                            Ocb.ComponentProperty["Channel2DataType.Value"] = this.DataTypeChangeToValue(str5,
                                                                                                         this.
                                                                                                             Array_DataType);
                        }
                        if (str6 == "3")
                        {
                            Ocb.ComponentProperty["Channel3AxisName.Value"] = this.AxisNameChangeToValue(str4,
                                                                                                         this.
                                                                                                             Array_AxisName);
                            Ocb.ComponentProperty["Channel3DataType.Value"] = this.DataTypeChangeToValue(str5,
                                                                                                         this.
                                                                                                             Array_DataType);
                        }
                        if (str6 == "4")
                        {
                            Ocb.ComponentProperty["Channel4AxisName.Value"] = this.AxisNameChangeToValue(str4,
                                                                                                         this.
                                                                                                             Array_AxisName);
                            Ocb.ComponentProperty["Channel4DataType.Value"] = this.DataTypeChangeToValue(str5,
                                                                                                         this.
                                                                                                             Array_DataType);
                        }
                    }
                }
                if (str2.Substring(0, 2) != "//")
                {
                    var list5 = new ArrayList();
                    // Splitting on tabs leaves an empty last piece from the trailing tab that
                    // every saved row has. Empty pieces are dropped, so the remaining values keep
                    // their column order.
                    string[] strArray = str2.Split(new[] {'\t'});
                    for (int m = 0; m < strArray.Length; m++)
                    {
                        if (strArray[m] != "")
                        {
                            list5.Add(strArray[m]);
                        }
                    }
                    // Relies on the channel 0 header coming before the data rows, as the saver
                    // writes it; rows read earlier would put the position value into channel 1.
                    // Example: with position, the row "1.000\t2.000\t3.000\t" gives 1.0 to the
                    // position list and 2.0 and 3.0 to lists 0 and 1.
                    if (position)
                    {
                        list3.Add(Convert.ToDouble(list5[0].ToString().Trim()));
                        for (int n = 0; n < (list5.Count - 1); n++)
                        {
                            list[n].Add(Convert.ToDouble(list5[n + 1].ToString().Trim()));
                        }
                    }
                    else
                    {
                        for (int num13 = 0; num13 < list5.Count; num13++)
                        {
                            list[num13].Add(Convert.ToDouble(list5[num13].ToString().Trim()));
                        }
                    }
                }
            }
            // Concatenates the column lists in channel order, each becoming a block of the row
            // count, then appends position. This gives the saver's layout: with two channels and
            // 100 rows, position starts at index 200.
            for (int k = 0; k < 4; k++)
            {
                if (list[k] != null)
                {
                    list2.InsertRange(list2.Count, list[k]);
                }
            }
            if (list3.Count != 0)
            {
                list2.InsertRange(list2.Count, list3);
            }
            // Also reports position when data rows carried a position column, although position
            // had to be true already for that column to be read.
            if (list3.Count != 0)
            {
                position = true;
            }
            return (double[]) list2.ToArray(typeof (double));
        }

        /// <summary>
        /// Writes four files named FileName plus a suffix, one per source kind. Each has a header
        /// and DataLength lines of the form "G01 &lt;a&gt;&lt;x&gt; &lt;b&gt;&lt;y&gt;". File i
        /// takes its coordinates from SourceData[2i] and SourceData[2i+1], so the array needs at
        /// least eight tables, each keyed by int 0 to DataLength-1. A missing key yields null, and
        /// ToString then throws.
        /// </summary>
        public void SaveSourceDataTxtFile(string FileName, float Radius, float Feedrate, string Work_Plane,
                                          ref Hashtable[] SourceData)
        {
            string str = "";
            string str2 = "";
            string path = "";
            // The first two characters of Work_Plane are the axis letters; for example "YZ" gives
            // "G01 Y... Z...". An empty plane writes lines with no letters, and a plane of one
            // character makes Substring(1, 1) throw.
            if (Work_Plane != "")
            {
                str = Work_Plane.Substring(0, 1);
                str2 = Work_Plane.Substring(1, 1);
            }
            for (int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        path = FileName + "_MachinePosition.txt";
                        break;
                    case 1:
                        path = FileName + "_ServoCommand.txt";
                        break;
                    case 2:
                        path = FileName + "_AbsoluteCounter.txt";
                        break;
                    case 3:
                        path = FileName + "_DualAbsoluteCounter.txt";
                        break;
                }
                // Each of the four files is opened, filled and closed before the next one starts;
                // an existing file of the same name is overwritten.
                var writer = new StreamWriter(path);
                writer.WriteLine("// SampleTime: " + this.AcqSampleTime + ", DataLength: " + this.DataLength +
                                 ", Radius: " + Radius + ", Feedrate: " + Feedrate + ", " + Work_Plane +
                                 "-Value Unit: mm");
                for (int k = 0; k < this.DataLength; k++)
                {
                    string str3 = SourceData[i*2][k].ToString();
                    string str4 = SourceData[(i*2) + 1][k].ToString();
                    writer.WriteLine("G01 " + str + str3 + " " + str2 + str4);
                }
                writer.Close();
            }
        }

        /// <summary>
        /// Writes a header with the run settings, then a CW block pairing c1 with c3 and a CCW
        /// block pairing c2 with c4, one line "G01 &lt;axis&gt;&lt;value&gt;.
        /// &lt;axis&gt;&lt;value&gt;." per pair. Tables are read with int keys 0 to Count-1 of c1
        /// or c2, so c3 and c4 must hold the same keys. DataAcquisitionOLSLoadFile reads this back
        /// and expects the text of each value to contain no decimal point.
        /// </summary>
        public void DataAcquisitionOLSSaveFile(string FileName, float Radius, float Feedrate, string Work_PlaneValue,
                                               int XSource, int YSource, Hashtable c1, Hashtable c2, Hashtable c3,
                                               Hashtable c4, double X, double Y)
        {
            string str;
            string str2;
            // Only an exact "XY" or "YZ" is recognised; any other text, including "ZX", writes Z
            // and X.
            if (Work_PlaneValue == "XY")
            {
                str = "X";
                str2 = "Y";
            }
            else if (Work_PlaneValue == "YZ")
            {
                str = "Y";
                str2 = "Z";
            }
            else
            {
                str = "Z";
                str2 = "X";
            }
            var writer = new StreamWriter(FileName);
            writer.WriteLine("//This is a title,to describe the objective of this data acquisiton in Optical Linear Scale.");
            // Fields are separated by ", ". Every field the loader reads is followed by a comma,
            // which the loader needs to find the end of the value; only the final Value Unit field
            // has none.
            writer.WriteLine("//SampleTime=" + this.AcqSampleTime + ", DataLength=" + this.DataLength + ", Radius=" +
                             Radius + ", Feedrate=" + Feedrate + ", Work_Plane=" + Work_PlaneValue + ", XSource=" +
                             XSource + ", YSource=" + YSource + ", X_Coordinate=" + X + ", Y_Coordinate=" + Y +
                             ", Value Unit= mm");
            // The Coordinate number, not the name, tells the loader which pair of tables the
            // following lines fill.
            writer.WriteLine("//Coordinate=1,Name=CW");
            for (int i = 0; i < c1.Count; i++)
            {
                string str3 = c1[i].ToString();
                string str4 = c3[i].ToString();
                // Each value is followed by a literal '.', which the loader uses as the end of the
                // field. Example: values 120 and -35 in the XY plane give "G01 X120. Y-35.".
                writer.WriteLine("G01 " + str + str3 + ". " + str2 + str4 + ".");
            }
            writer.WriteLine("//Coordinate=2,Name=CCW");
            for (int j = 0; j < c2.Count; j++)
            {
                string str5 = c2[j].ToString();
                string str6 = c4[j].ToString();
                writer.WriteLine("G01 " + str + str5 + ". " + str2 + str6 + ".");
            }
            writer.Close();
        }

        /// <summary>
        /// Uses the same layout as DataAcquisitionOLSSaveFile, but writes Data_Source instead of
        /// XSource and YSource, and trims the plane text before matching it and before writing it.
        /// </summary>
        public void DataAcquisitionBallBarSaveFile(string FileName, float Radius, float Feedrate,
                                                   string Work_PlaneValue, string Data_SourceValue, Hashtable c1,
                                                   Hashtable c2, Hashtable c3, Hashtable c4, double X, double Y)
        {
            string str;
            string str2;
            // Trimming here lets padded plane text such as " YZ" still select Y and Z; any other
            // text, after trimming, writes Z and X.
            if (Work_PlaneValue.Trim() == "XY")
            {
                str = "X";
                str2 = "Y";
            }
            else if (Work_PlaneValue.Trim() == "YZ")
            {
                str = "Y";
                str2 = "Z";
            }
            else
            {
                str = "Z";
                str2 = "X";
            }
            var writer = new StreamWriter(FileName);
            writer.WriteLine("//This is a title,to describe the objective of this data acquisiton in BallBar.");
            writer.WriteLine("//SampleTime=" + this.AcqSampleTime + ", DataLength=" + this.DataLength + ", Radius=" +
                             Radius + ", Feedrate=" + Feedrate + ", Work_Plane=" + Work_PlaneValue.Trim() +
                             ", Data_Source=" + Data_SourceValue.Trim() + ", X_Coordinate=" + X +
                             ", Y_Coordinate=" + Y + ", Value Unit= mm");
            writer.WriteLine("//Coordinate=1,Name=CW");
            for (int i = 0; i < c1.Count; i++)
            {
                string str3 = c1[i].ToString();
                string str4 = c3[i].ToString();
                writer.WriteLine("G01 " + str + str3 + ". " + str2 + str4 + ".");
            }
            writer.WriteLine("//Coordinate=2,Name=CCW");
            for (int j = 0; j < c2.Count; j++)
            {
                string str5 = c2[j].ToString();
                string str6 = c4[j].ToString();
                writer.WriteLine("G01 " + str + str5 + ". " + str2 + str6 + ".");
            }
            writer.Close();
        }

        /// <summary>
        /// Clears c1 to c4 and refills them from the CW and CCW blocks, keyed by int from 0 in file
        /// order. Header settings go into Ocb inputs, the sample time into Ocbadjust, and
        /// DataLength into DL. Lines are classified by prefix, so every trimmed line needs at least
        /// three characters and every '//' line at least thirteen.
        /// </summary>
        public void DataAcquisitionOLSLoadFile(string file, OCBrowser Ocb, OCBrowser Ocbadjust, Hashtable c1,
                                               Hashtable c2, Hashtable c3, Hashtable c4, ref int DL)
        {
            var reader = new StreamReader(file);
            string str = "";
            var list = new ArrayList();
            string str2 = "";
            // Separate running keys for the CW tables (num) and the CCW tables (num2), so each
            // pair of tables holds 0 to n-1 with no gaps.
            int num = 0;
            int num2 = 0;
            c1.Clear();
            c2.Clear();
            c3.Clear();
            c4.Clear();
            while (str != null)
            {
                str = reader.ReadLine();
                if (str != null)
                {
                    list.Add(str);
                }
            }
            reader.Close();
            for (int i = 0; i < list.Count; i++)
            {
                string str5 = list[i].ToString().Trim();
                if (str5.Substring(0, 2) == "//")
                {
                    if (str5.Substring(2, 10) == "SampleTime")
                    {
                        int index = str5.IndexOf("SampleTime=");
                        if (index >= 0)
                        {
                            int num5 = str5.IndexOf(',', index);
                            Ocbadjust.ComponentProperty["Lab_Sampletime.Caption"] = str5.Substring(index + 11,
                                                                                                   (num5 - index) - 11);
                        }
                        // The search is for "DataLength=" itself, 11 characters long, so DL gets
                        // the saved per-channel length.
                        index = str5.IndexOf("DataLength=");
                        if (index >= 0)
                        {
                            int num6 = str5.IndexOf(',', index);
                            DL = Convert.ToInt32(str5.Substring(index + 11, (num6 - index) - 11));
                        }
                        index = str5.IndexOf("Radius=");
                        if (index >= 0)
                        {
                            int num7 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_Radius.Value"] = str5.Substring(index + 7, (num7 - index) - 7);
                        }
                        index = str5.IndexOf("Feedrate=");
                        if (index >= 0)
                        {
                            int num8 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_Feedrate.Value"] = str5.Substring(index + 9, (num8 - index) - 9);
                        }
                        index = str5.IndexOf("Work_Plane=");
                        if (index >= 0)
                        {
                            int num9 = str5.IndexOf(',', index);
                            // The plane is stored as its list index through
                            // Work_PlaneChangeToValue, while the source and coordinate values are
                            // stored as plain text.
                            Ocb.ComponentProperty["Inp_Work_Plane.Value"] =
                                this.Work_PlaneChangeToValue(str5.Substring(index + 11, (num9 - index) - 11));
                        }
                        index = str5.IndexOf("XSource=");
                        if (index >= 0)
                        {
                            int num10 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_X_coordinateSource.Value"] =
                                str5.Substring(index + 8, (num10 - index) - 8);
                        }
                        index = str5.IndexOf("YSource=");
                        if (index >= 0)
                        {
                            int num11 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_Y_coordinateSource.Value"] =
                                str5.Substring(index + 8, (num11 - index) - 8);
                        }
                        index = str5.IndexOf("X_Coordinate=");
                        if (index >= 0)
                        {
                            int num12 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_x_coordinate.Value"] =
                                str5.Substring(index + 13, (num12 - index) - 13);
                        }
                        // Y_Coordinate is followed by ", Value Unit", so its closing comma exists
                        // in saved files.
                        index = str5.IndexOf("Y_Coordinate=");
                        if (index >= 0)
                        {
                            int num13 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_y_coordinate.Value"] =
                                str5.Substring(index + 13, (num13 - index) - 13);
                        }
                    }

                    // str2 keeps the current block number until the next Coordinate header. G01
                    // lines before any such header, or under a number other than 1 or 2, are
                    // skipped.
                    if (str5.Substring(2, 11) == "Coordinate=")
                    {
                        int num14 = str5.IndexOf("Coordinate=");
                        if (num14 >= 0)
                        {
                            int num15 = str5.IndexOf(',', num14);
                            str2 = str5.Substring(num14 + 11, (num15 - num14) - 11);
                        }
                    }
                }
                // Values are cut by position. The first starts at index 5, after "G01 " and one
                // axis letter, and ends at the first '.'. The second starts three characters after
                // that dot, past ". " and its axis letter, and ends at the last '.'. Example: "G01
                // X120. Y-35." gives "120" from index 5 to 8 and "-35" from 11 to 14.
                if (str5.Substring(0, 3) == "G01")
                {
                    int num16 = str5.IndexOf('.');
                    int num17 = str5.LastIndexOf('.');
                    if (str2 == "1")
                    {
                        string s = str5.Substring(5, num16 - 5);
                        string str7 = str5.Substring(num16 + 3, (num17 - num16) - 3);
                        c1.Add(num, Convert.ToDouble(s));
                        c3.Add(num, Convert.ToDouble(str7));
                        num++;
                    }
                    else if (str2 == "2")
                    {
                        string str8 = str5.Substring(5, num16 - 5);
                        string str9 = str5.Substring(num16 + 3, (num17 - num16) - 3);
                        c2.Add(num2, Convert.ToDouble(str8));
                        c4.Add(num2, Convert.ToDouble(str9));
                        num2++;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the same way as DataAcquisitionOLSLoadFile, except that Data_Source is read into
        /// Inp_Data_Source as an index, in place of the XSource and YSource fields.
        /// </summary>
        public void DataAcquisitionBallBarLoadFile(string file, OCBrowser Ocb, OCBrowser Ocbadjust, Hashtable c1,
                                                   Hashtable c2, Hashtable c3, Hashtable c4, ref int DL)
        {
            var reader = new StreamReader(file);
            string str = "";
            var list = new ArrayList();
            string str2 = "";
            int num = 0;
            int num2 = 0;
            c1.Clear();
            c2.Clear();
            c3.Clear();
            c4.Clear();
            while (str != null)
            {
                str = reader.ReadLine();
                if (str != null)
                {
                    list.Add(str);
                }
            }
            reader.Close();
            for (int i = 0; i < list.Count; i++)
            {
                string str5 = list[i].ToString().Trim();
                if (str5.Substring(0, 2) == "//")
                {
                    if (str5.Substring(2, 10) == "SampleTime")
                    {
                        int index = str5.IndexOf("SampleTime=");
                        if (index >= 0)
                        {
                            int num5 = str5.IndexOf(',', index);
                            Ocbadjust.ComponentProperty["Lab_Sampletime.Caption"] = str5.Substring(index + 11,
                                                                                                   (num5 - index) - 11);
                        }
                        index = str5.IndexOf("DataLength=");
                        if (index >= 0)
                        {
                            int num6 = str5.IndexOf(',', index);
                            DL = Convert.ToInt32(str5.Substring(index + 11, (num6 - index) - 11));
                        }
                        index = str5.IndexOf("Radius=");
                        if (index >= 0)
                        {
                            int num7 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_Radius.Value"] = str5.Substring(index + 7, (num7 - index) - 7);
                        }
                        index = str5.IndexOf("Feedrate=");
                        if (index >= 0)
                        {
                            int num8 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_Feedrate.Value"] = str5.Substring(index + 9, (num8 - index) - 9);
                        }
                        index = str5.IndexOf("Work_Plane=");
                        if (index >= 0)
                        {
                            int num9 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_Work_Plane.Value"] =
                                this.Work_PlaneChangeToValue(str5.Substring(index + 11, (num9 - index) - 11));
                        }
                        // "Data_Source=" is 12 characters; the text is converted to its list
                        // index, and unknown text gives "0".
                        index = str5.IndexOf("Data_Source=");
                        if (index >= 0)
                        {
                            int num10 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_Data_Source.Value"] =
                                this.Data_SourceChangeToValue(str5.Substring(index + 12, (num10 - index) - 12));
                        }
                        index = str5.IndexOf("X_Coordinate=");
                        if (index >= 0)
                        {
                            int num11 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_x_coordinate.Value"] =
                                str5.Substring(index + 13, (num11 - index) - 13);
                        }
                        index = str5.IndexOf("Y_Coordinate=");
                        if (index >= 0)
                        {
                            int num12 = str5.IndexOf(',', index);
                            Ocb.ComponentProperty["Inp_y_coordinate.Value"] =
                                str5.Substring(index + 13, (num12 - index) - 13);
                        }
                    }

                    if (str5.Substring(2, 11) == "Coordinate=")
                    {
                        int num13 = str5.IndexOf("Coordinate=");
                        if (num13 >= 0)
                        {
                            int num14 = str5.IndexOf(',', num13);
                            str2 = str5.Substring(num13 + 11, (num14 - num13) - 11);
                        }
                    }
                }
                if (str5.Substring(0, 3) == "G01")
                {
                    int num15 = str5.IndexOf('.');
                    int num16 = str5.LastIndexOf('.');
                    if (str2 == "1")
                    {
                        string s = str5.Substring(5, num15 - 5);
                        string str7 = str5.Substring(num15 + 3, (num16 - num15) - 3);
                        c1.Add(num, Convert.ToDouble(s));
                        c3.Add(num, Convert.ToDouble(str7));
                        num++;
                    }
                    else if (str2 == "2")
                    {
                        string str8 = str5.Substring(5, num15 - 5);
                        string str9 = str5.Substring(num15 + 3, (num16 - num15) - 3);
                        c2.Add(num2, Convert.ToDouble(str8));
                        c4.Add(num2, Convert.ToDouble(str9));
                        num2++;
                    }
                }
            }
        }

        /// <summary>
        /// Scans every element and, for each known name, copies its text into the matching Ocb
        /// input. Element order does not matter, unknown elements are ignored, and a repeated
        /// element overwrites the earlier value. Direction and axis name are stored as list indices
        /// through their ChangeToValue helpers, which give "0" for unrecognised text.
        /// </summary>
        public void CompensationLoadXmlSetting(string file, OCBrowser Ocb)
        {
            var reader = new System.Xml.XmlTextReader(file);
            // With no resolver, external references such as a DTD are not fetched while the file
            // is read.
            reader.XmlResolver = null;
            while (reader.Read() == true)
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    string a;
                    if (reader.Name == "PositiveLimit")
                    {
                        // ReadString returns the element's text content and moves the reader past
                        // it.
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Positivelimit.Value"] = a;
                    }
                    if (reader.Name == "NegativeLimit")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Negativelimit.Value"] = a;
                    }
                    if (reader.Name == "FirstMDirection")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_FirstMDirection.Value"] = this.DirectionChangeToValue(a);
                    }
                    if (reader.Name == "MeasureFeedrate")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_MeasureFeedrate.Value"] = a;
                    }
                    if (reader.Name == "AxisName")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_AxisName.Value"] = this.Com_AxisNameChangeToValue(a);
                    }
                    if (reader.Name == "Length")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Length.Value"] = a;
                    }
                    if (reader.Name == "OLS_Source")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_OLS.Value"] = a;
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Reads the elements written by OLSSaveXmlSetting. Only Work_Plane is converted, to its
        /// list index; the other values are copied as text.
        /// </summary>
        public void OLSLoadXmlSetting(string file, OCBrowser Ocb)
        {
            var reader = new System.Xml.XmlTextReader(file);
            reader.XmlResolver = null;
            while (reader.Read() == true)
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    string a;
                    if (reader.Name == "Radius")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Radius.Value"] = a;
                    }
                    if (reader.Name == "Feedrate")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Feedrate.Value"] = a;
                    }
                    if (reader.Name == "Work_Plane")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Work_Plane.Value"] = this.Work_PlaneChangeToValue(a);
                    }
                    if (reader.Name == "X_Coordinate")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_x_coordinate.Value"] = a;
                    }
                    if (reader.Name == "Y_Coordinate")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_y_coordinate.Value"] = a;
                    }
                    if (reader.Name == "XSource")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_X_coordinateSource.Value"] = a;
                    }
                    if (reader.Name == "YSource")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Y_coordinateSource.Value"] = a;
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// The data source element is named Date_Source, which matches the tag
        /// BallBarSaveXmlSetting writes, so the two methods round-trip.
        /// </summary>
        public void BallBarLoadXmlSetting(string file, OCBrowser Ocb)
        {
            var reader = new System.Xml.XmlTextReader(file);
            reader.XmlResolver = null;
            while (reader.Read() == true)
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    string a;
                    if (reader.Name == "Radius")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Radius.Value"] = a;
                    }
                    if (reader.Name == "Feedrate")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Feedrate.Value"] = a;
                    }
                    if (reader.Name == "Work_Plane")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Work_Plane.Value"] = this.Work_PlaneChangeToValue(a);
                    }
                    if (reader.Name == "X_Coordinate")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_x_coordinate.Value"] = a;
                    }
                    if (reader.Name == "Y_Coordinate")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_y_coordinate.Value"] = a;
                    }
                    if (reader.Name == "Date_Source")
                    {
                        a = reader.ReadString();
                        Ocb.ComponentProperty["Inp_Data_Source.Value"] = this.Data_SourceChangeToValue(a);
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Writes the file that CompensationLoadXmlSetting reads, turning the direction and axis
        /// indices back into text with the ChangeToCaption helpers; an index outside their tables
        /// throws. Values are inserted without XML escaping, so they must not contain markup
        /// characters if the loader is to parse them.
        /// </summary>
        public void CompensationSaveXmlSetting(string file, OCBrowser Ocb)
        {
            var writer = new StreamWriter(file);
            writer.WriteLine("<Content>");
            writer.WriteLine("\t<Title>This is title,to save content in the Intercept Compensation.</Title>");
            writer.WriteLine("\t<PositiveLimit>" + Ocb.ComponentProperty["Inp_Positivelimit.Value"] +
                             "</PositiveLimit>");
            writer.WriteLine("\t<NegativeLimit>" + Ocb.ComponentProperty["Inp_Negativelimit.Value"] +
                             "</NegativeLimit>");
            writer.WriteLine("\t<FirstMDirection>" +
                             this.DirChangeToCaption(Ocb.ComponentProperty["Inp_FirstMDirection.Value"]) +
                             "</FirstMDirection>");
            writer.WriteLine("\t<MeasureFeedrate>" + Ocb.ComponentProperty["Inp_MeasureFeedrate.Value"] +
                             "</MeasureFeedrate>");
            writer.WriteLine("\t<AxisName>" + this.AxisNameChangeToCaption(Ocb.ComponentProperty["Inp_AxisName.Value"]) +
                             "</AxisName>");
            writer.WriteLine("\t<Length>" + Ocb.ComponentProperty["Inp_Length.Value"] + "</Length>");
            writer.WriteLine("\t<OLS_Source>" + Ocb.ComponentProperty["Inp_OLS.Value"] + "</OLS_Source>");
            writer.WriteLine("</Content>");
            writer.Close();
        }

        /// <summary>
        /// Writes the elements that OLSLoadXmlSetting reads. Only the plane index is turned into
        /// text; the other inputs are written as they are.
        /// </summary>
        public void OLSSaveXmlSetting(string file, OCBrowser Ocb)
        {
            var writer = new StreamWriter(file);
            writer.WriteLine("<Content>");
            writer.WriteLine("\t<Title>This is title,to save content in the Optical Linear Scale.</Title>");
            writer.WriteLine("\t<Radius>" + Ocb.ComponentProperty["Inp_Radius.Value"] + "</Radius>");
            writer.WriteLine("\t<Feedrate>" + Ocb.ComponentProperty["Inp_Feedrate.Value"] + "</Feedrate>");
            writer.WriteLine("\t<Work_Plane>" + this.Work_PlaneChangeToCaption(Ocb.ComponentProperty["Inp_Work_Plane.Value"]) +
                             "</Work_Plane>");
            writer.WriteLine("\t<X_Coordinate>" + Ocb.ComponentProperty["Inp_x_coordinate.Value"] + "</X_Coordinate>");
            writer.WriteLine("\t<Y_Coordinate>" + Ocb.ComponentProperty["Inp_y_coordinate.Value"] + "</Y_Coordinate>");
            writer.WriteLine("\t<XSource>" + Ocb.ComponentProperty["Inp_X_coordinateSource.Value"] + "</XSource>");
            writer.WriteLine("\t<YSource>" + Ocb.ComponentProperty["Inp_Y_coordinateSource.Value"] + "</YSource>");
            writer.WriteLine("</Content>");
            writer.Close();
        }

        /// <summary>
        /// Writes the elements that BallBarLoadXmlSetting reads, including the Date_Source tag,
        /// with the plane and data-source indices turned into their text names.
        /// </summary>
        public void BallBarSaveXmlSetting(string file, OCBrowser Ocb)
        {
            var writer = new StreamWriter(file);
            writer.WriteLine("<Content>");
            writer.WriteLine("\t<Title>This is title,to save content in the BallBarSetting.</Title>");
            writer.WriteLine("\t<Radius>" + Ocb.ComponentProperty["Inp_Radius.Value"] + "</Radius>");
            writer.WriteLine("\t<Feedrate>" + Ocb.ComponentProperty["Inp_Feedrate.Value"] + "</Feedrate>");
            writer.WriteLine("\t<Work_Plane>" + this.Work_PlaneChangeToCaption(Ocb.ComponentProperty["Inp_Work_Plane.Value"]) +
                             "</Work_Plane>");
            writer.WriteLine("\t<X_Coordinate>" + Ocb.ComponentProperty["Inp_x_coordinate.Value"] + "</X_Coordinate>");
            writer.WriteLine("\t<Y_Coordinate>" + Ocb.ComponentProperty["Inp_y_coordinate.Value"] + "</Y_Coordinate>");
            writer.WriteLine("\t<Date_Source>" + this.Data_SourceChangeToCaption(Ocb.ComponentProperty["Inp_Data_Source.Value"]) +
                             "</Date_Source>");
            writer.WriteLine("</Content>");
            writer.Close();
        }

        /// <summary>
        /// Finds a resolution's index by comparing a with the ToString text of each table entry, so
        /// a must be written the way float formatting writes it in the current culture. For example
        /// "10" gives "4" and "0.2" gives "1". Unknown text returns "0", the same as the first
        /// entry.
        /// </summary>
        public string ChangeToBallBarResolutionValue(string a)
        {
            string str = "0";
            float[] numArray = new[] {0.1f, 0.2f, 1f, 2f, 10f, 20f, 50f, 100f, 200f, 500f, 1000f};
            for (int i = 0; i < numArray.Length; i++)
            {
                if (a == numArray[i].ToString())
                {
                    str = i.ToString();
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Reverses ChangeToBallBarResolutionValue: "4" gives 10. An index outside 0 to 10 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float ChangeToBallBarResolutionCaption(string a)
        {
            float[] numArray = new[] {0.1f, 0.2f, 1f, 2f, 10f, 20f, 50f, 100f, 200f, 500f, 1000f};
            return numArray[Convert.ToInt32(a)];
        }

        /// <summary>
        /// Index to resolution: "3" gives 100 and "12" gives 180000. An index outside 0 to 12
        /// throws.
        /// </summary>
        public int ValueChangeToResolution(string n)
        {
            int[] numArray = new[] {10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 180000};
            return numArray[Convert.ToInt32(n)];
        }

        /// <summary>
        /// Index to resolution in a table ten times smaller than the one in ValueChangeToResolution
        /// for the first twelve entries: "3" gives 10. An index outside 0 to 12 throws.
        /// </summary>
        public float XValueChangeToResolution(string n)
        {
            float[] numArray = new[] {1f, 2f, 5f, 10f, 20f, 50f, 100f, 200f, 500f, 1000f, 2000f, 5000f, 10000f};
            return numArray[Convert.ToInt32(n)];
        }

        /// <summary>
        /// Reverses ValueChangeToResolution: 100 gives "3". A value not in the table gives "0", the
        /// same as 10.
        /// </summary>
        public string ResolutionChangeToValue(int n)
        {
            int num = 0;
            int[] numArray = new[] {10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 180000};
            for (int i = 0; i < numArray.Length; i++)
            {
                if (n == numArray[i])
                {
                    num = i;
                    break;
                }
            }
            return num.ToString();
        }

        /// <summary>
        /// Uses exact float equality, so only values equal to a table entry match; for example 2000
        /// gives "10", and anything else gives "0".
        /// </summary>
        public string XResolutionChangeToValue(float n)
        {
            int num = 0;
            float[] numArray = new[] {1f, 2f, 5f, 10f, 20f, 50f, 100f, 200f, 500f, 1000f, 2000f, 5000f, 10000f};
            for (int i = 0; i < numArray.Length; i++)
            {
                if (n == numArray[i])
                {
                    num = i;
                    break;
                }
            }
            return num.ToString();
        }

        /// <summary>
        /// "0" gives "AbsoluterCounter" and "1" gives "DualAbsoluterCounter"; any other index
        /// throws.
        /// </summary>
        public string Data_SourceChangeToCaption(string n)
        {
            string[] strArray = new[] {"AbsoluterCounter", "DualAbsoluterCounter"};
            return strArray[Convert.ToInt32(n)];
        }

        /// <summary>
        /// "0" gives "PositiveDirection" and "1" gives "NegativeDirection"; any other index throws.
        /// </summary>
        public string DirChangeToCaption(string n)
        {
            string[] strArray = new[] {"PositiveDirection", "NegativeDirection"};
            return strArray[Convert.ToInt32(n)];
        }

        /// <summary>
        /// "0" to "2" give X, Y and Z; any other index throws.
        /// </summary>
        public string AxisNameChangeToCaption(string n)
        {
            string[] strArray = new[] {"X", "Y", "Z"};
            return strArray[Convert.ToInt32(n)];
        }

        /// <summary>
        /// An empty index gives "XY", the same as "0"; other indices outside 0 to 2 throw.
        /// </summary>
        public string Work_PlaneChangeToCaption(string n)
        {
            string[] strArray = new[] {"XY", "YZ", "ZX"};
            string str = "XY";
            if (n != "")
            {
                str = strArray[Convert.ToInt32(n)];
            }
            return str;
        }

        /// <summary>
        /// Trims the text before matching; unknown text gives "0", the same as the first entry.
        /// </summary>
        public string Data_SourceChangeToValue(string a)
        {
            string[] strArray = new[] {"AbsoluterCounter", "DualAbsoluterCounter"};
            string str = "0";
            for (int i = 0; i < strArray.Length; i++)
            {
                if (a.Trim() == strArray[i])
                {
                    str = i.ToString();
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Reverses Work_PlaneChangeToCaption: "YZ" gives "1"; unmatched text gives "0", which is
        /// also the index of "XY".
        /// </summary>
        public string Work_PlaneChangeToValue(string a)
        {
            string[] strArray = new[] {"XY", "YZ", "ZX"};
            string str = "0";
            for (int i = 0; i < strArray.Length; i++)
            {
                if (a.Trim() == strArray[i])
                {
                    str = i.ToString();
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Reverses DirChangeToCaption on trimmed text; anything other than the two names gives
        /// "0".
        /// </summary>
        public string DirectionChangeToValue(string a)
        {
            string[] strArray = new[] {"PositiveDirection", "NegativeDirection"};
            string str = "0";
            for (int i = 0; i < strArray.Length; i++)
            {
                if (a.Trim() == strArray[i])
                {
                    str = i.ToString();
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Reverses AxisNameChangeToCaption on trimmed text: "Z" gives "2", and unknown names give
        /// "0".
        /// </summary>
        public string Com_AxisNameChangeToValue(string a)
        {
            string[] strArray = new[] {"X", "Y", "Z"};
            string str = "0";
            for (int i = 0; i < strArray.Length; i++)
            {
                if (a.Trim() == strArray[i])
                {
                    str = i.ToString();
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Compares a, untrimmed, against the text of each list element. The first match wins, and
        /// a name not in the list gives "0", the same as the first entry.
        /// </summary>
        public string AxisNameChangeToValue(string a, ArrayList b)
        {
            int num = 0;
            for (int i = 0; i < b.Count; i++)
            {
                if (b[i].ToString() == a)
                {
                    num = i;
                    break;
                }
            }
            return num.ToString();
        }

        /// <summary>
        /// Works like AxisNameChangeToValue on the data type list: exact text match, first match
        /// wins, and "0" when nothing matches.
        /// </summary>
        public string DataTypeChangeToValue(string a, ArrayList b)
        {
            int num = 0;
            for (int i = 0; i < b.Count; i++)
            {
                if (b[i].ToString() == a)
                {
                    num = i;
                    break;
                }
            }
            return num.ToString();
        }
    }
}
