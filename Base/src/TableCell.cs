/*
 * Models one table cell: its text, author, edit time, background and font colours and styling,
 * located by cell, header and row ids. Both constructors start from init's defaults, and
 * copyTableCell copies every field from another cell. send and recv write and read the same fields
 * in the same order through an ObjectMsg, so any change to one must be matched in the other.
 */
using System;

namespace Base
{
    public class TableCell
    {
        public uint headerId;
        public uint rowId;
        public uint cellId;
        public String by;
        public String text;
        public DateTime editTime;

        public byte backgroundRed;
        public byte backgroundGreen;
        public byte backgroundBlue;

        public byte fontRed;
        public byte fontGreen;
        public byte fontBlue;
        public Int32 fontSize;

        public bool bold;
        public bool italics;
        public bool underline;
        public bool fontProportional;


        public TableCell()
        {
            init();
        }
        /// <summary>
        /// Runs init first, so the edit time is the construction time and colours and font take the
        /// defaults; only author, text and the three ids come from the arguments.
        /// </summary>
        public TableCell(String _by, String _text, uint _cellId, uint _headerId, uint _rowId)
        {
            init();
            by = _by;
            text = _text;
            cellId = _cellId;
            headerId = _headerId;
            rowId = _rowId;
        }
        /// <summary>
        /// Copies all seventeen fields, ids included, so this cell takes on the source's position
        /// in the table as well as its content and styling.
        /// </summary>
        public void copyTableCell(TableCell _tableCell)
        {
            by = _tableCell.by;
            text = _tableCell.text;
            editTime = _tableCell.editTime;
            backgroundRed = _tableCell.backgroundRed;
            backgroundGreen = _tableCell.backgroundGreen;
            backgroundBlue = _tableCell.backgroundBlue;
            fontRed = _tableCell.fontRed;
            fontGreen = _tableCell.fontGreen;
            fontBlue = _tableCell.fontBlue;
            fontSize = _tableCell.fontSize;
            bold = _tableCell.bold;
            italics = _tableCell.italics;
            underline = _tableCell.underline;
            fontProportional = _tableCell.fontProportional;
            cellId = _tableCell.cellId;
            headerId = _tableCell.headerId;
            rowId = _tableCell.rowId;
        }
        /// <summary>
        /// Defaults are a white background (255,255,255), black font of size 11 that is
        /// proportional with no bold, italics or underline, empty author and text, all ids 0, and
        /// the current UTC time.
        /// </summary>
        private void init()
        {
            by = "";
            text = "";
            setTimeNow();

            backgroundRed = 255;
            backgroundGreen = 255;
            backgroundBlue = 255;

            fontRed = 0;
            fontGreen = 0;
            fontBlue = 0;
            fontSize = 11;

            bold = false;
            italics = false;
            underline = false;
            fontProportional = true;

            cellId = 0;
            headerId = 0;
            rowId = 0;
        }
        public void setTime(DateTime _dt)
        {
            editTime = _dt;
        }

        /// <summary>
        /// The edit time is kept in UTC, matching the UTC conversions used by send and recv.
        /// </summary>
        public void setTimeNow()
        {
            setTime(DateTime.UtcNow);
        }

        public DateTime getTime()
        {
            return editTime;
        }

        public void send(ObjectMsg m)
        {
            m.SendUInt32(cellId);
            m.SendUInt32(headerId);
            m.SendUInt32(rowId);
            m.SendString(by);
            m.SendString(text);
            m.SendUInt32((uint)editTime.ToFileTimeUtc());
            m.SendByte(backgroundRed);
            m.SendByte(backgroundGreen);
            m.SendByte(backgroundBlue);
            m.SendByte(fontRed);
            m.SendByte(fontGreen);
            m.SendByte(fontBlue);
            m.SendInt32(fontSize);
            m.SendBool(bold);
            m.SendBool(italics);
            m.SendBool(underline);
            m.SendBool(fontProportional);
        }
        /// <summary>
        /// Reads each field in exactly the order send writes them; if the two orders differ, every
        /// later read is misaligned.
        /// </summary>
        public void recv(ObjectMsg m)
        {
            cellId = m.ReadUInt32();
            headerId = m.ReadUInt32();
            rowId = m.ReadUInt32();
            by = m.ReadString();
            text = m.ReadString();
            UInt32 i = m.ReadUInt32();
            // The received value is taken as a UTC file time.
            editTime = DateTime.FromFileTimeUtc(i);
            backgroundRed = m.ReadByte();
            backgroundGreen = m.ReadByte();
            backgroundBlue = m.ReadByte();
            fontRed = m.ReadByte();
            fontGreen = m.ReadByte();
            fontBlue = m.ReadByte();
            fontSize = m.ReadInt32();
            bold = m.ReadBool();
            italics = m.ReadBool();
            underline = m.ReadBool();
            fontProportional = m.ReadBool();

            // A cell that arrives with empty text but a non-white background gets five spaces as
            // its text; for example background 255,255,0 with text "" becomes "     ", while
            // background 255,255,255 with text "" stays empty.
            if (text == "")
            {
                if ((backgroundRed != 255) || (backgroundGreen != 255) || (backgroundBlue != 255))
                {
                    text = "     ";
                }
            }

        }
    }

}
