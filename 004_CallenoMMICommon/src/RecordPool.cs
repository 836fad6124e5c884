/*
 * Routes incoming data records into per-channel node lists. RegisterChannel binds a record type
 * (event, data type and parameter) to a channel ID and gives that channel an empty list. SetData
 * appends each record's node to the list of its bound channel, and GetPointList hands that list
 * back. Both dictionaries must be filled by RegisterChannel before SetData has any effect.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class RecordPool
    {
        public void Clear()
        {
            m_ChannelIdMap.Clear();
            m_NodeListMap.Clear();
        }

        /// <summary>
        /// A record type that is already registered leaves everything as it is, including its
        /// collected nodes. Otherwise, a channel bound to another type is moved to the new type,
        /// and its node list is replaced by an empty one.
        /// </summary>
        public void RegisterChannel(uint nChannelID, uint nEventID, uint nDataType, uint nParam)
        {
            EventTriggerStruct.RecordType newRecordType;
            newRecordType.EventID = nEventID;
            newRecordType.DataType = nDataType;
            newRecordType.Param = nParam;
			
            if( m_ChannelIdMap.ContainsKey(newRecordType) ) 
                return;

            if( m_ChannelIdMap.ContainsValue(nChannelID) )
            {
                foreach (EventTriggerStruct.RecordType k in m_ChannelIdMap.Keys)
                {
                    if (m_ChannelIdMap[k] == nChannelID)
                    {
                        m_ChannelIdMap.Remove(k);
                        break;
                    }
                } 
            }
            m_ChannelIdMap.Add(newRecordType, nChannelID);
            
            List<EventTriggerStruct.DataNode> nodeList = new List<EventTriggerStruct.DataNode>();
            m_NodeListMap[nChannelID] = nodeList;

        }
        /// <summary>
        /// Records whose type has no channel are skipped. A channel without a node list ends the
        /// whole loop, so the records after it are dropped.
        /// </summary>
        public void SetData(List<EventTriggerStruct.DataRecord> tRecordList )
        {
            for( int i=0;i<tRecordList.Count;i++ )
            {
                if( !m_ChannelIdMap.ContainsKey( tRecordList[i].tType ) )
                    continue;

                uint nChannelId = m_ChannelIdMap[ tRecordList[i].tType ];

                if( !m_NodeListMap.ContainsKey(nChannelId) )
                    return ;

                m_NodeListMap[nChannelId].Add(tRecordList[i].tNode);

            }
        }

        public List<EventTriggerStruct.DataNode> GetPointList( uint nChannelId )
        {
            if( !m_NodeListMap.ContainsKey(nChannelId) )
                return null;

            // The stored list itself is returned, so later SetData calls show up in it.
            return m_NodeListMap[nChannelId];
        }

        private Dictionary< EventTriggerStruct.RecordType , uint > m_ChannelIdMap = new Dictionary< EventTriggerStruct.RecordType , uint >();
        private Dictionary< uint , List<EventTriggerStruct.DataNode> > m_NodeListMap= new Dictionary< uint , List<EventTriggerStruct.DataNode> >();
    }
    
}
