/*
 * Protobuf container holding the list of string tables as field 1.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace App.Globals
{
    [ProtoBuf.ProtoContract]
    internal class StringTableList
    {
        [ProtoBuf.ProtoMember(1)]
        public List<StringTable> stringTables = new List<StringTable>();
    }
}
