/*
 * Decides which entries of a TParamSpec array are listed, and with what title and range. The
 * one-argument constructor keeps every index. The XML constructor reads one named Subject from a
 * filter file and walks each Section's number range. It finds each number by binary search in ps
 * and keeps the index unless OpParamType returns Disable. Kept indexes go into IndexArray, or into
 * one IndexArray2D row per Section for a 2D subject. GetParamTitle and GetParamRange reuse
 * OpParamType to pick resource text and range strings. ps must be sorted the way TParamSpec
 * compares, because both the constructor and isParamExist binary-search it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class ParamFilter
    {
        /// <summary>
        /// Number of entries in AxesFilterTable; it bounds the loop in OpAxesParamFilter.
        /// </summary>
        private const int AXES_ParamGroupNumber = 54;

        /// <summary>
        /// Stays null with the one-argument constructor. OpParamType lets everything through when
        /// it is SPLCA.
        /// </summary>
        public string GroupName;
        public int userlevel;
        /// <summary>
        /// Set when the matching Subject has storeType 2D. It makes Paramsize and isParamExist use
        /// IndexArray2D instead of IndexArray.
        /// </summary>
        private bool b2DArray;
        public int n2DSize;
        private TParamSpec[] ps;

        /// <summary>
        /// For 2D subjects this is the row count from the size attribute, not the number of
        /// parameters.
        /// </summary>
        public int Paramsize
        {
            get
            {
                if (b2DArray)
                {
                    return n2DSize;
                }
                else
                {
                    return IndexArray.Count;
                }
            }
        }

        /// <summary>
        /// Stays true unless the XML constructor parses the whole file without meeting the Subject;
        /// a missing file also leaves it true.
        /// </summary>
        public bool bParamGroupExist = true;

        /// <summary>
        /// Start numbers of per-axis parameter groups. Each group spans 16 numbers, except 121,
        /// 2401 and 2441, which span 32.
        /// </summary>
        private int[] AxesFilterTable =
        {
            21, 41, 61, 81, 101, 121, 161, 181, 201, 221,
            241, 261, 281, 301, 321, 341, 361, 381, 421, 441,
            461, 481, 501, 521, 541, 561, 581, 601, 621, 641,
            701, 821, 841, 861, 881, 901, 921, 941, 961, 1221,
            1241, 1301, 1321, 1341, 1361, 1381, 1401, 1421, 1441, 2401,
            2441, 2801, 2821, 2841
        };

        public string pass_protected = "enable";
        /// <summary>
        /// Holds indexes into ps, not parameter numbers.
        /// </summary>
        public List<int> IndexArray = new List<int>();
        public List<List<int>> IndexArray2D = new List<List<int>>();

        /// <summary>
        /// Keeps every index from 0 to ps.Length - 1 in order, without filtering. A null array is
        /// swallowed by the catch and leaves IndexArray empty.
        /// </summary>
        public ParamFilter(TParamSpec[] inputPs)
        {
            try
            {
                ps = inputPs;
                for (int i = 0; i < ps.Length; i++)
                {
                    IndexArray.Add(i);
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads forward only with XmlTextReader, so attribute order inside the Subject tag
        /// matters. storeType counts only after a matching name, and size only after storeType 2D,
        /// because each check uses a flag set by an earlier attribute.
        /// </summary>
        public ParamFilter(TParamSpec[] inputPs, string XmlFile, string subjectName, bool bSort)
        {
            ps = inputPs;

            // A missing file returns at once with IndexArray empty, so Paramsize is 0.
            if (!System.IO.File.Exists(XmlFile))return;
            XmlTextReader reader = new XmlTextReader(Utility.StreamReader(XmlFile, "FILE_KEY_PLACEHOLDER"));
            GroupName = subjectName;

            try
            {
                bool BScanSubject = false;
                int nTmpSize = 0;
                int nLoopLowBound = 0;
                int nLoopUpBound = 0;
                int nRowCont = 0;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "Subject")
                            {
                                BScanSubject = false;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "name" && reader.Value == subjectName)
                                    {
                                        BScanSubject = true;
                                    }

                                    if (BScanSubject && reader.Name == "storeType" && reader.Value == "2D")
                                    {
                                        b2DArray = true;
                                    }

                                    if (b2DArray && reader.Name == "size")
                                    {
                                        try
                                        {
                                            // A non-numeric size throws before any row is added.
                                            // Only 2D mode is turned off, and Sections then fill
                                            // IndexArray.
                                            nTmpSize = Convert.ToInt32(reader.Value);
                                            for (int i = 0; i < nTmpSize; i++)
                                            {
                                                IndexArray2D.Add(new List<int>());
                                            }
                                            n2DSize = nTmpSize;
                                        }
                                        catch
                                        {
                                            b2DArray = false;
                                        }
                                    }
                                }
                                if (BScanSubject == false)
                                {
                                    // Read up to the end tag of the non-matching subject, so the
                                    // node after it is still examined by the outer loop.
                                    reader.MoveToElement();//ignore this Element
                                    // An empty <Subject/> has no content to skip.
                                    if (!reader.IsEmptyElement)
                                    {
                                        int nSubjectDepth = reader.Depth;
                                        while (reader.Read() && reader.Depth > nSubjectDepth) { }
                                    }
                                }
                            }

                            if (reader.Name == "Section") //tag==Section
                            {
                                // interval defaults to 1 for each Section, but lowbound and
                                // upbound carry over from the previous Section when they are
                                // omitted.
                                int Value = 1;
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "lowbound") //tag==lowbound
                                    {
                                        nLoopLowBound = Utility.IntParse(reader.Value);
                                    }
                                    if (reader.Name == "upbound") //tag==upbound
                                    {
                                        nLoopUpBound = Utility.IntParse(reader.Value);
                                    }
                                    if (reader.Name == "interval") //interval
                                    {
                                        Value = Utility.IntParse(reader.Value);
                                    }
                                }
                                //All Of the Param is No ordered from now on
                                //Do filter operate
                                for (int j = nLoopLowBound; j <= nLoopUpBound; j += Value)
                                {
                                    // Each number in the range is binary-searched in ps, and
                                    // undefined numbers are skipped. Example: lowbound 201,
                                    // upbound 205 and interval 2 try 201, 203 and 205.
                                    TParamSpec key = new TParamSpec();
                                    key.No = j;
                                    nTmpSize = Array.BinarySearch(ps, 0, ps.Length, key);

                                    //Param is defined
                                    if (nTmpSize >= 0)
                                    {
                                        //Param is not Filtered
                                        if (OpParamType(j) != EOpParamType.Disable)
                                        {
                                            if (b2DArray)
                                            {
                                                // Each Section fills the next row. A Section beyond
                                                // the declared size throws
                                                // ArgumentOutOfRangeException, and the outer catch
                                                // turns that into the load-all fallback.
                                                IndexArray2D[nRowCont].Add(nTmpSize);
                                            }
                                            else
                                            {
                                                IndexArray.Add(nTmpSize);
                                            }
                                        }
                                    }
                                }
                                nRowCont++;
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // Only the matched Subject reaches this point, because non-matching
                            // ones are consumed by the skip above. Closing the reader ends the
                            // loop. isParamExist binary-searches IndexArray, so with bSort false
                            // the Sections must produce ascending indexes.
                            if (reader.Name == "Subject")
                            {
                                if (bSort)
                                {
                                    IndexArray.Sort();
                                }
                                reader.Close();
                                break;
                            }
                            break;
                    }
                }

                // BScanSubject reflects the last Subject seen, and it is still true when the
                // matching one was read.
                if (BScanSubject == false)
                {
                    bParamGroupExist = false;
                }
            }
            catch
            {
                //Parsing Filter File Error => load all param
                try
                {
                    //Assume that IndexArray is not yet filled yet;
                    for (int j = 0; j < ps.Length; j++)
                    {
                        // Any parse error falls back to listing every index of ps.
                        IndexArray.Add(j);
                    }
                    if (bSort) IndexArray.Sort();
                    if (null != reader) reader.Close();
                }
                catch { }
            }
            finally
            {
                if (null != reader) reader.Close();
            }
        }

        private enum EOpAxesType
        {
            Normal,
            Disable
        }

        private enum EOpParamType
        {
            Normal,
            Disable,
            ParamInputLimit
        }

        #region "Get Param Property"

        /// <summary>
        /// Finds the group that contains No. It allows the first nNumEnabled numbers of a 16-wide
        /// group, or the first 2 × nNumEnabled numbers of a 32-wide group. Example: with 3 enabled
        /// axes, 21 to 23 are Normal and 24 to 36 are Disable. In group 121, 121 to 126 are Normal
        /// and 127 to 152 are Disable. Numbers outside every group are Normal.
        /// </summary>
        private EOpAxesType OpAxesParamFilter(long No)
        {
            int iSearch;
            bool isAxesParam = false;
            for (iSearch = 0; iSearch < AXES_ParamGroupNumber; iSearch++)
            {
                if ((AxesFilterTable[iSearch] == 121) ||
					(AxesFilterTable[iSearch] == 2401) ||
					(AxesFilterTable[iSearch] == 2441)
				   )
                {
                    if (No >= AxesFilterTable[iSearch] && No < AxesFilterTable[iSearch] + 32)
                    {
                        isAxesParam = true;
                        break;
                    }
                }

                if (No >= AxesFilterTable[iSearch] && No < AxesFilterTable[iSearch] + 16)
                {
                    isAxesParam = true;
                    break;
                }
            }
            int nNumEnabled = Cnc.OptionProtect.getEnabledAxes();
            // iSearch still indexes the matched group here, because the loop broke on it.
            if (isAxesParam)
            {
                if ((AxesFilterTable[iSearch] == 121) ||
					(AxesFilterTable[iSearch] == 2401) ||
					(AxesFilterTable[iSearch] == 2441)
				   )
                {
                    if (No < AxesFilterTable[iSearch] + nNumEnabled * 2)
                    {
                        return EOpAxesType.Normal;
                    }
                    else
                    {
                        return EOpAxesType.Disable;
                    }
                }

                if (No < AxesFilterTable[iSearch] + nNumEnabled)
                {
                    return EOpAxesType.Normal;
                }

                return EOpAxesType.Disable;
            }

            return EOpAxesType.Normal;
        }

        /// <summary>
        /// Checks run in order and the first match wins: SPLCA subjects, then the axis filter, then
        /// fixed numbers tied to Cnc.OptionProtect flags. ParamInputLimit keeps a parameter listed
        /// but gives it another title key and a capped range. Disable drops it from the XML-built
        /// lists and gives an empty title and the range 0 ~ 0.
        /// </summary>
        private EOpParamType OpParamType(long No)
        {
            if (GroupName == "SPLCA")
            {
                return EOpParamType.Normal;
            }

            if (OpAxesParamFilter(No) == EOpAxesType.Disable)
            {
                return EOpParamType.Disable;
            }

            if (No == 731)
            {
                return EOpParamType.ParamInputLimit;
            }

            if (No >= 201 && No <= 219)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(1) == 1)
                {
                    return EOpParamType.Normal;
                }

                return EOpParamType.ParamInputLimit;
            }

            if (No == 407)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(38) == 1)
                {
                    return EOpParamType.Normal;
                }

                return EOpParamType.Disable;
            }

            if (No >= 1221 && No <= 1239)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(6) == 1)
                {
                    return EOpParamType.Normal;
                }

                return EOpParamType.ParamInputLimit;
            }

            if (No == 3219)
            {
                return EOpParamType.ParamInputLimit;
            }

            if (No >= 3051 && No <= 3053)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(38) == 1 && Cnc.OptionProtect.isFunctionEnabled(41) == 1)
                {
                    return EOpParamType.Normal;
                }

                return EOpParamType.Disable;
            }

            if (No == 3802)
            {
                if (Cnc.OptionProtect.isOptionEnabled(11) > 0)
                {
                    return EOpParamType.Normal;
                }

                return EOpParamType.ParamInputLimit;
            }

            if (No == 3808)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(39) == 1)
                {
                    return EOpParamType.Normal;
                }

                return EOpParamType.Disable;
            }

            if (No == 3825 || No == 3865 || No == 3875 || No == 3885)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(5) == 1)
                {
                    return EOpParamType.Normal;
                }

                return EOpParamType.ParamInputLimit;
            }

            if (No == 4008)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(8) == 1)
                {
                    return EOpParamType.Normal;
                }
                return EOpParamType.Disable;
            }

            return EOpParamType.Normal;
        }

        /// <summary>
        /// Upper bound text for ParamInputLimit parameters; numbers not listed here give 0. For
        /// parameter 731 it depends on Machine.isAxesGroupNumLimit.
        /// </summary>
        private string OpParamRangeChange(long No)
        {
            string spRange = "0";

            if (No == 731)
            {
                if (Machine.isAxesGroupNumLimit)
                {
                    spRange = "2";
                }
                else
                {
                    spRange = "4";
                }
            }

            if (No >= 201 && No <= 219)
            {
                spRange = "2";
            }

            if (No >= 1221 && No <= 1239)
            {
                spRange = "1";
            }

            if (No == 3219)
            {
                spRange = "3";
            }

            if (No == 3802)
            {
                spRange = "1";
            }

            if (No == 3825 || No == 3865 || No == 3875 || No == 3885)
            {
                spRange = "4";
            }

            return spRange;
        }
        /// <summary>
        /// For Normal parameters it tries Param&lt;No&gt; and then the spec's Title. For
        /// ParamInputLimit it tries ParamLimit&lt;No&gt; first, so 3802 tries ParamLimit3802 before
        /// Param3802. Disabled parameters get an empty string.
        /// </summary>
        public string GetParamTitle(TParamSpec ParamData)
        {
            if (OpParamType(ParamData.No) == EOpParamType.Normal)
            {
                string strTmp = ResMap.Lookup("Param" + ParamData.No);
                if (strTmp != null)
                {
                    return strTmp;
                }
                return ParamData.Title;
            }
            else if (OpParamType(ParamData.No) == EOpParamType.ParamInputLimit)
            {
                string strTmp = ResMap.Lookup("ParamLimit" + ParamData.No);
                if (strTmp != null)
                {
                    return strTmp;
                }
                strTmp = ResMap.Lookup("Param" + ParamData.No);
                if (strTmp != null)
                {
                    return strTmp;
                }
                return ParamData.Title;
            }

            return "";
        }

        /// <summary>
        /// Example: a Normal spec with LBound 0 and UBound 9999 gives 0~9999, and a limited
        /// parameter 201 with LBound 0 gives 0~2.
        /// </summary>
        public string GetParamRange(TParamSpec ParamData)
        {
            if (OpParamType(ParamData.No) == EOpParamType.Normal)
            {
                return ParamData.LBound.ToString() + "~" + ParamData.UBound.ToString();
            }
            else if (OpParamType(ParamData.No) == EOpParamType.ParamInputLimit)
            {
                return ParamData.LBound.ToString() + "~" + OpParamRangeChange(ParamData.No);
            }

            return "0 ~ 0";//Nothing fit
        }
        #endregion

        /// <summary>
        /// Overload that discards the row and column.
        /// </summary>
        public bool isParamExist(int paramNo)
        {
            int row = -1;
            int col = -1;
            return isParamExist(paramNo, ref row, ref col);
        }

        /// <summary>
        /// Finds paramNo's index in ps, then binary-searches for that index in IndexArray or in
        /// each IndexArray2D row in turn. On success, row and col give the position in the filtered
        /// list; col is not touched in 1D mode. On failure both keep the values passed in.
        /// </summary>
        public bool isParamExist(int paramNo, ref int row, ref int col)
        {
            int iSearchPositoin = -1;
            int keyParam = 0;

            TParamSpec search = new TParamSpec();
            search.No = paramNo;
            keyParam = Array.BinarySearch(ps, 0, ps.Length, search);

            if (keyParam >= 0)
            {
                if (b2DArray)
                {
                    for (int i = 0; i < IndexArray2D.Count; i++)
                    {
                        iSearchPositoin = IndexArray2D[i].BinarySearch(0, IndexArray2D[i].Count, keyParam, null);
                        if (iSearchPositoin >= 0)
                        {
                            row = i;
                            col = iSearchPositoin;
                            return true;
                        }
                    }
                }
                else
                {
                    iSearchPositoin = IndexArray.BinarySearch(0, IndexArray.Count, keyParam, null);
                    if (iSearchPositoin >= 0)
                    {
                        row = iSearchPositoin;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
