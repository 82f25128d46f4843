/*
 * Pairs a TagName with a string value and moves it through an ObjectMsg as a 16-bit id followed by
 * a string. Recv reads the fields in the same order Send writes them.
 */
using System;

using Base;

namespace Base.Metrics
{
    public class MetricTag
    {
        //
        // a name and a value
        //
        private TagName _name;
        private string _value;

        public TagName Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
        }

        public MetricTag(TagName aName, string aValue)
        {
            _name = aName;
            _value = aValue;
        }

        public override string ToString()
        {
            // Renders as name, colon and value, for example Null: for a tag read with an unknown
            // id.
            return this.Name.ToString() + ":" + this.Value;
        }

        public void Send(ObjectMsg aMsg)
        {
            // The cast keeps only the low 16 bits, so TagName values must fit in a ushort to
            // round-trip.
            aMsg.SendUInt16((ushort)_name);
            aMsg.SendString(this.Value);
        }

        public void Recv(ObjectMsg aMsg)
        {
            ushort value = aMsg.ReadUInt16();
            // For an unknown id the string is read and discarded, so the bytes after it stay in
            // step.
            if (Enum.IsDefined(typeof(TagName), Enum.ToObject(typeof(TagName), value)))
            {
                _name = (TagName)Enum.ToObject(typeof(TagName), value);
                _value = aMsg.ReadString();
            }
            else
            {
                aMsg.ReadString();
                // Null marks a tag whose id this build does not know; its value is emptied.
                _name = TagName.Null;
                _value = "";
            }
        }
    }
}
