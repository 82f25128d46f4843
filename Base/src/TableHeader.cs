/*
 * Describes a table column: its item type, id, preferred width, cell alignment, lock flag, caption
 * text and a list of choices. copyTableHeader and recv refill the existing choices list instead of
 * replacing it. send and recv use the same field order, with the choices written as an Int32 count
 * followed by each string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Base
{
    public class TableHeader
    {
        public TableItemType headerType;
        public uint headerId;
        public Int32 preferredWidth;
        public TableCellAlignment cellAlignment;
        public bool locked;
        public String text;

        public List<String> choices;


        /// <summary>
        /// Defaults to a left-aligned, unlocked text column with width 0, empty text and an empty
        /// but non-null choices list.
        /// </summary>
        public TableHeader()
        {
            headerType = TableItemType.VRT_TextType;
            headerId = 0;
            preferredWidth = 0;
            cellAlignment = TableCellAlignment.TA_Left;
            locked = false;
            text = "";
            choices = new List<string>();
        }

        public void copyTableHeader(TableHeader copy)
        {
            headerType = copy.headerType;
            headerId = copy.headerId;
            preferredWidth = copy.preferredWidth;
            cellAlignment = copy.cellAlignment;
            locked = copy.locked;
            text = copy.text;
            // Clearing first leaves exactly the source's choices in the same order; the list
            // object itself is kept, so anything holding a reference to it sees the new contents.
            choices.Clear();
            for (int i = 0; i < copy.choices.Count; i++)
            {
                choices.Add(copy.choices[i]);
            }
        }

        public void send(ObjectMsg m)
        {
            // Type and alignment each go out as a single byte, and recv casts them back from one
            // byte.
            m.SendByte((byte)headerType);
            m.SendUInt32(headerId);
            m.SendInt32(preferredWidth);
            m.SendByte((byte)cellAlignment);
            m.SendBool(locked);
            m.SendString(text);
            m.SendInt32(choices.Count);
            for (int i = 0; i < choices.Count; i++)
            {
                m.SendString(choices[i]);
            }
        }
        public void recv(ObjectMsg m)
        {
            headerType = (TableItemType)m.ReadByte();
            headerId = m.ReadUInt32();
            preferredWidth = m.ReadInt32();
            cellAlignment = (TableCellAlignment)m.ReadByte();
            locked = m.ReadBool();
            text = m.ReadString();

            // The count is read before any strings; a count of zero or less leaves choices empty.
            int i, c = m.ReadInt32();
            choices.Clear();
            for (i = 0; i < c; i++)
            {
                choices.Add(m.ReadString());
            }
        }
    }
    }
