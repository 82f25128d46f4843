/*
 * Holds one table row: its id, preferred height, lock flag and the list of its cells. send and
 * recv carry only the row's own fields, while the cells travel separately through writeCells and
 * readCells, so a reader must call recv and readCells in the same order the writer called send and
 * writeCells. Lookups and deletions scan the cell list from the start and act on the first match
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Base
{
    public class TableRow
    {
        public List<TableCell> cells;
        public uint rowId;
        public Int32 preferredHeight;
        public bool locked;
        public TableRow()
        {
            rowId = 0;
            preferredHeight = 1;
            locked = false;
            cells = new List<TableCell>();
        }

        /// <summary>
        /// Takes only height and lock from the other row; rowId and cells are left unchanged.
        /// </summary>
        public void modifyRow(TableRow modifiedRow)
        {
                preferredHeight = modifiedRow.preferredHeight;
                locked = modifiedRow.locked;
        }
        public void clearCells()
        {
            cells.Clear();
        }
        public void send(ObjectMsg _m)
        {
            _m.SendUInt32(rowId);
            _m.SendInt32(preferredHeight);
            _m.SendBool(locked);
        }

        public void recv(ObjectMsg _m)
        {
            rowId = _m.ReadUInt32();
            preferredHeight = _m.ReadInt32();
            locked = _m.ReadBool();
        }
        public void writeCells(ObjectMsg _m)
        {
            int i, c;
            c = cells.Count;
            _m.SendInt32(c);
            for (i = 0; i < c; i++)
            {
                cells[i].send(_m);
            }
        }
        /// <summary>
        /// Clears existing cells first, so the row ends up with exactly the received cells; each
        /// one starts with TableCell defaults and is then overwritten field by field by recv.
        /// </summary>
        public void readCells(ObjectMsg _m)
        {
            clearCells();
            int i, c;
            c = _m.ReadInt32();
            for (i = 0; i < c; i++)
            {
                TableCell cell = new TableCell();
                cell.recv(_m);
                cells.Add(cell);
            }
        }

        /// <summary>
        /// Returns the first cell with a matching cellId, or null if none matches.
        /// </summary>
        public TableCell findCell(uint cellId)
        {
            for (int i = cells.Count, j = 0; j < i; j++)
            {
                TableCell p = cells[j];
                if (p.cellId == cellId)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Removes at most one cell, the first match, and reports whether any was removed;
        /// returning right after RemoveAt keeps the cached count i from being used once the list
        /// has shrunk.
        /// </summary>
        public bool deleteCell(uint cellId)
        {
            for (int i = cells.Count, j = 0; j < i; j++)
            {
                if (cells[j].cellId == cellId)
                {
                    cells.RemoveAt(j);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first cell in the given column, or null if the row has none there.
        /// </summary>
        public TableCell findCellByHeaderId(uint headerId)
        {
            for (int i = cells.Count, j = 0; j < i; j++)
            {
                TableCell p = cells[j];
                if (p.headerId==headerId)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Removes only the first cell with this headerId and then stops; if none matches, the row
        /// is left unchanged.
        /// </summary>
        public void deleteColumn(uint headerId)
        {
            for (int i = cells.Count, j = 0; j < i; j++)
            {
                if (cells[j].headerId==headerId)
                {
                    cells.RemoveAt(j);
                    return;
                }
            }
        }
    }
}
