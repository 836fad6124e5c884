/*
 * Reads XML with INPUT entries that hold Name, InputStorage, RegistryVar and MappingToRegistry.
 * For each complete entry whose flag is "1", it appends a MappingRtoL to the caller's list and
 * copies that registry variable into the PLC R register.
 */
using System;
using System.Xml;
namespace Calleno.MMICommon.OBControl
{
	class InputNode
	{
		public InputNode(string DataIn, MappingList MappingArray)
		{
			
			string name,Registry,RRegistry,MappingToRegistry;
			
		    //-------------------------
			// decode the xml format
			//--------------------------
			XmlDocument InReader = new XmlDocument();
			InReader.LoadXml(DataIn);
			XmlNodeReader nodeReader = new XmlNodeReader(InReader);

			string tagname = "";
			// At most one flag is 1 at a time, chosen by the last recognised element. The next
			// text node fills that field and clears the flag, so any further text before another
			// recognised element is ignored.
			int li_name = 0,li_Registry = 0,li_RRegistry = 0, li_MappingToRegistry = 0;

			name="";
			Registry="";
			RRegistry="";
			MappingToRegistry="";
			while (nodeReader.Read())
			{

				switch (nodeReader.NodeType)
				{
					case XmlNodeType.Element:
						tagname = nodeReader.Name;

						if (Tools.Str.Equ(tagname,"Name"))
						{ li_name = 1; li_Registry = 0; li_RRegistry = 0; li_MappingToRegistry = 0; }
						else if (Tools.Str.Equ(tagname, "InputStorage"))
						{ li_name = 0; li_Registry = 1; li_RRegistry = 0; li_MappingToRegistry = 0; }
						else if (Tools.Str.Equ(tagname, "RegistryVar"))
						{ li_name = 0; li_Registry = 0; li_RRegistry = 1; li_MappingToRegistry = 0; }
						else if (Tools.Str.Equ(tagname, "MappingToRegistry"))
						{ li_name = 0; li_Registry = 0; li_RRegistry = 0; li_MappingToRegistry = 1; }
						
						break;
						
					case XmlNodeType.Text:
						if (li_name == 1) 
						{
							name = nodeReader.Value;						
							li_name = 0;
						}
						else if (li_Registry == 1) 
						{
							Registry = nodeReader.Value;						
							li_Registry = 0;
						}
						else if (li_RRegistry == 1) 
						{
							RRegistry = nodeReader.Value;						
							li_RRegistry = 0;
						}
						else if (li_MappingToRegistry == 1) 
						{
							MappingToRegistry = nodeReader.Value;						
							li_MappingToRegistry = 0;
						}
						break;
                    case XmlNodeType.EndElement:
                        // Field values are reset after each INPUT element, so a later INPUT
                        // missing a tag does not reuse the earlier value.
                        if (Tools.Str.Equ(nodeReader.Name, "INPUT"))         
                        {
                            try
                            {
                                // InputStorage becomes the MappingRtoL R index and RegistryVar the
                                // L index, each with its letter removed.
                                if ((name.Length > 0) && (Registry.Length > 0) &&
                                     (RRegistry.Length > 0) && (MappingToRegistry == "1"))
                                {
                                    MappingRtoL AddMapping = new MappingRtoL(name, Registry, RRegistry);
                                    MappingArray.Add(AddMapping);
                                    // also change the cnc.plc.
                                    try
                                    {
                                        // The mapping just added is the last item in the list. If
                                        // this copy throws, the exception is discarded and the
                                        // mapping stays in the list.
                                        int lastIndex = MappingArray.Count - 1;
                                        OpenCNC.Cnc.PLC.RRegister[MappingArray[lastIndex].RRegister] =
                                            OpenCNC.Cnc.RegistryVar[MappingArray[lastIndex].LRegisry];
                                    }
                                    catch (Exception ee2)
                                    {
                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                            }
                            name = "";
                            Registry = "";
                            RRegistry = "";
                            MappingToRegistry = "";
                        }    
					break;
				}
			}
	      
		}
	}
}
