/*
 * Protobuf-serialized list of key/value attributes, tested against a filter dictionary to decide
 * whether the set matches it.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace App.Globals
{
    [ProtoBuf.ProtoContract]
    internal class StringAttributeSet
    {
        [ProtoBuf.ProtoMember(1)]
        public List<StringAttribute> entries = new List<StringAttribute>();

        /// <summary>
        /// Appends without checking for an existing key, so duplicates are kept.
        /// </summary>
        public void AddEntry(string attributeKey, string attributeValue)
        {
            StringAttribute item = new StringAttribute
            {
                key = attributeKey,
                value = attributeValue
            };
            entries.Add(item);
        }

        /// <summary>
        /// An attribute whose key is absent from the filter is ignored, "*" matches any filter
        /// value, and otherwise the values must match exactly (ordinal, case-sensitive). An empty
        /// set returns true. Example: {lang=en, os=*} against {lang:"en", os:"ios"} is true;
        /// against {lang:"de"} it is false.
        /// </summary>
        public bool IsCompatible(Dictionary<string, string> filter)
        {
            using (List<StringAttribute>.Enumerator enumerator = entries.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    StringAttribute current = enumerator.Current;
                    string filterValue;
                    if (filter.TryGetValue(current.key, out filterValue))
                    {
                        if (!current.value.Equals("*"))
                        {
                            // An empty filter value is logged and counts as a mismatch, even if
                            // the attribute value is empty.
                            if (string.IsNullOrEmpty(filterValue))
                            {
                                Global.LogErrorMessage("StringAttributes.IsCompatible: filterValue is empty for " + current.key, null);
                                return false;
                            }
                            if (!filterValue.Equals(current.value))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        [ProtoBuf.ProtoContract()]
        public class StringAttribute
        {
            [ProtoBuf.ProtoMember(1)]
            public string key;

            [ProtoBuf.ProtoMember(2)]
            public string value;
        }
    }
}
