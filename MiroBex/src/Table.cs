/*
 * Shows a shared table as a Xamarin.Forms view that switches between a small thumbnail (icon,
 * title and close button) and a full scrollable grid. The table model is two lists, headers in
 * m_cols and rows in m_rows, whose cells point back to headers by id. SetItem decodes a stored
 * binary snapshot into these lists. The On* handlers then apply one incremental change each and
 * redraw. Every redraw goes through rebuildView, which throws away all grid children and rebuilds
 * them from the lists, so the lists are the only state that must stay correct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using Base;

using Vclient;
using Base.Content;

namespace MiroBex
{
    public class Table : ContentView
    {
        /// <summary>
        /// Owning page; used for closing the view, permission checks and the room background
        /// colour.
        /// </summary>
        private RoomPage m_roomPage;
        private RoomClient m_roomClient;
        /// <summary>
        /// Stays null until SetItem runs, and OnCloseClicked does nothing while it is null.
        /// </summary>
        public DBItem m_dbitem;
        private DBData m_dbdata;

        Label m_thumbTxt;

        Grid m_table;

        Button m_buttonClose;
        Button m_thumbButtonClose;

        StackLayout m_thumbView;
        StackLayout m_fullView;

        /// <summary>
        /// Column order on screen is the order of this list; each header's headerId is what cells
        /// use to find their column.
        /// </summary>
        private List<TableHeader> m_cols;
        /// <summary>
        /// Grid row j+1 shows the cells of m_rows[j], because grid row 0 holds the headers.
        /// </summary>
        private List<TableRow> m_rows;
        /// <summary>
        /// Holds the format version read from the last snapshot; setData only decodes version 1.
        /// </summary>
        private ushort m_version;
        /// <summary>
        /// Read from the snapshot and kept.
        /// </summary>
        private uint m_nextId;

        ScrollView m_scrollView;

        public event EventHandler<ThreadMessage> listener;

        public Table(RoomPage aRoomPage, RoomClient aRoomClient)
        {
            m_roomPage = aRoomPage;
            m_roomClient = aRoomClient;


            m_version = 1;
            m_nextId = 0;
            m_cols = new List<TableHeader>();
            m_rows = new List<TableRow>();

            // Picks one of three widths by platform, then forces 48 on iOS phones. The close
            // buttons are 4 larger, e.g. 48 gives a 52 by 52 button.
            double width = DeviceUtils.OnPlatform<double>((double)64.0, (double)48.0, (double)48.0);
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone) width = 48.0;
            var buttonSize = width + 4.0;

            var height = buttonSize;
            m_buttonClose = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = buttonSize,
                HeightRequest = height,
                BackgroundColor = Color.FromRgb(245, 245, 245),
                HorizontalOptions = LayoutOptions.End
            };
            // The full-view and thumbnail close buttons share this handler, so either closes the
            // same item.
            m_buttonClose.Clicked += OnCloseClicked;

            m_thumbButtonClose = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = buttonSize,
                HeightRequest = height,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            m_thumbButtonClose.Clicked += OnCloseClicked;

            m_thumbTxt = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                Text = "Table",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var sayBoard = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Image() { Source = "table.png" },
                    m_thumbTxt,
                }
            };
            m_thumbView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    m_thumbButtonClose,
                    sayBoard
                }
            };

            // The grid is made once and kept; later redraws only empty and refill it, so
            // m_scrollView keeps pointing at the same Grid.
            m_table = makeTable();

            m_scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Both,
                Content = m_table
            };


            m_fullView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    m_buttonClose,
                    m_scrollView
                }
            };

            // Full view is the starting content; SetThumbnailMode swaps between the two prebuilt
            // layouts without rebuilding them.
            Content = m_fullView;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += 
                (s, e) => { OnThumbnailClicked(s,e);};
            // Only the title label is tappable, not the icon or the whole thumbnail.
            m_thumbTxt.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void OnThumbnailClicked(object s, EventArgs e)
        {
            Logger.DLog("-- OnThumbnailClicked View ---");
            // Passes a mouse opcode to whoever subscribed to listener, with this view as the
            // sender.
            Util.SendNonThreadMessage(new ThreadMessage((int)Base.Util.PublicOpcodes.POPCODE_MOUSE), listener, this);
        }

        void OnCloseClicked(object sender, EventArgs e)
        {
            if (m_dbitem == null)
                return;
            // Asks the page to close this item by its id, tagged as table content.
            m_roomPage.OnCloseContentView(m_dbitem.itemID, CONTENT_TYPE.CT_TABLE);
        }

        public void UpdatePermissions()
        {
            // Both close buttons are shown only to users with table write permission.
            bool haveWBPermission = m_roomPage.haveRoomPermission(Util.RoomPermissions.PERM_WRTABLE);

            m_buttonClose.IsVisible = haveWBPermission;
            m_thumbButtonClose.IsVisible = haveWBPermission;
        }


        /// <summary>
        /// With clearData false the lists survive and only the grid is emptied, which is how
        /// rebuildView starts. With true the model is emptied as well, as setData does before
        /// decoding.
        /// </summary>
        public void Clear(bool clearData)
        {
            if (clearData)
            {
                m_cols.Clear();
                m_rows.Clear();
            }

            m_table.Children.Clear();

            m_table.ColumnDefinitions.Clear();
            m_table.RowDefinitions.Clear();
        }

        Grid makeTable()
        {
            var table = new Grid();

            // The grey background shows through the 2-unit spacing between white cells, so it
            // draws the grid lines.
            table.BackgroundColor = Color.FromRgb(200, 200, 200);

            table.ColumnSpacing = 2.0;
            table.RowSpacing = 2.0;

            return table;
        }

        public void SetItem(DBItem dbitem, DBData dbdata)
        {
            m_dbitem = dbitem;
            m_dbdata = dbdata;

            // Decoding comes before the title update, so the label shows the item name even when
            // the blob is null or unreadable.
            setData(dbdata);

            m_thumbTxt.Text = m_dbitem.name;
        }

        /// <summary>
        /// Changes only the displayed label; m_dbitem.name is left as it was.
        /// </summary>
        public void RenameTable(String tableName)
        {
            m_thumbTxt.Text = tableName;
        }


        void setData(DBData dbdata)
        {
            try
            {
                // The old table is cleared first, so a null blob, a wrong version or a decoding
                // error leaves an empty table rather than stale data.
                Clear(true);

                if (dbdata == null)
                    return;

                // Stream order is version (UInt16), next id (UInt32), header count (Int32) and
                // that many headers, then row count (Int32) and that many rows. Each row reads its
                // own fields and then its cells.
                ObjectMsg objectMsg = new ObjectMsg(dbdata.blob, dbdata.size);
                m_version = objectMsg.ReadUInt16();
                if (m_version != 1)
                    return;

                m_nextId = objectMsg.ReadUInt32();

                int count = objectMsg.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    TableHeader ch = new TableHeader();
                    ch.recv(objectMsg);
                    m_cols.Add(ch);
                }

                int rowCnt = objectMsg.ReadInt32();
                for (int i = 0; i < rowCnt; i++)
                {
                    TableRow cell = new TableRow();
                    cell.recv(objectMsg);
                    cell.readCells(objectMsg);
                    m_rows.Add(cell);
                }

                // Reached only after a full decode. If an exception is thrown partway, the lists
                // keep what was read but the grid stays empty until the next redraw.
                rebuildView();
            }
            catch (Exception e)
            {
                // Decode errors are logged and swallowed, so callers never see them.
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);

            }
        }


        public void rebuildView()
        {
            // Removes every child and definition but keeps m_cols and m_rows.
            Clear(false);

            int cols = m_cols.Count,
                rows = m_rows.Count;

            // Counts the auto rows defined so far below the star-height header row. It starts at
            // -1 so the first cell adds definitions for row 0 and row 1.
            int curRow = -1;
            try
            {
                // Header row takes a star share of the height; data rows added below are
                // auto-sized.
                m_table.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                for (int i = 0; i < cols; i++)
                {
                    m_table.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(80.0, GridUnitType.Auto)
                    });
                }


                // The outer loop runs over columns and the inner one over rows. A cell is drawn
                // only when its row holds a cell for that column's headerId, so cells whose header
                // was deleted are not drawn.
                for (int i = 0; i < cols; i++)
                {
                    TableHeader tableHeader = (TableHeader)m_cols[i];
                    if (tableHeader != null)
                    {
                        Label l = new Label()
                        {
                            BackgroundColor = Color.White,
                            Text = tableHeader.text,
                            TextColor = Color.Black,
                            FontSize = 22
                        };
                        m_table.Children.Add(l, i, 0);
                        for (int j = 0; j < rows; j++)
                        {
                            TableRow tableRow = (TableRow)m_rows[j];
                            if (tableRow != null)
                            {
                                TableCell tableCell = tableRow.findCellByHeaderId(tableHeader.headerId);

                                if (tableCell != null)
                                {
                                    // Adds auto rows until curRow reaches j+1. For example, the
                                    // first cell found at j = 2 with curRow = -1 adds four
                                    // definitions (curRow 0 to 3). Later cells in lower rows add
                                    // none.
                                    while (j + 1 > curRow)
                                    {
                                        curRow++;

                                        m_table.RowDefinitions.Add(new RowDefinition()
                                        {
                                            Height = new GridLength(1, GridUnitType.Auto)
                                        });
                                    }

                                    FontAttributes fontAttributes = FontAttributes.None;

                                    // Italic and bold are combined as flags, so a cell can be
                                    // both.
                                    if (tableCell.italics)
                                    {
                                        fontAttributes = FontAttributes.Italic;
                                    }

                                    if (tableCell.bold)
                                    {
                                        fontAttributes |= FontAttributes.Bold;
                                    }

                                    Color backColor;
                                    // A colour of all-zero components counts as no background and
                                    // is drawn white. A pure black background therefore shows as
                                    // white.
                                    if (tableCell.backgroundRed != 0 || tableCell.backgroundGreen != 0 || tableCell.backgroundBlue != 0)
                                    {
                                        backColor = Color.FromRgb(tableCell.backgroundRed, tableCell.backgroundGreen, tableCell.backgroundBlue);
                                    }
                                    else
                                    {
                                        backColor = Color.White;
                                    }


                                    var cell = new Label()
                                    {
                                        BackgroundColor = backColor,
                                        Text = tableCell.text,
                                        TextColor = Color.FromRgb(tableCell.fontRed, tableCell.fontGreen, tableCell.fontBlue),
                                        FontSize = tableCell.fontSize + 8,
                                        FontAttributes = fontAttributes
                                    };


                                    // Rows with no cells get no label, so their grid row stays
                                    // empty but keeps its position.
                                    m_table.Children.Add(cell, i, j+1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure partway leaves the grid partly filled; the error is only logged.
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
            }
         
        }

        public void SetThumbnailMode(bool thumbMode)
        {
            // Thumbnail mode uses a narrow left padding and a fixed light grey. Full mode leaves
            // 60 units at the top and takes the room colour from the page.
            if (thumbMode)
            {
                Content = m_thumbView;
                Padding = new Thickness(5, 0, 0, 0);
                BackgroundColor = Color.FromRgb(245,245,245);
            }
            else
            {
                Content = m_fullView;
                // Input and visibility are restored only once an item is set.
                if (m_dbitem != null)
                {
                    m_scrollView.InputTransparent = false;
                    m_table.IsVisible = true;
                }

                Padding = new Thickness(5, 60, 5, 0);
                BackgroundColor = m_roomPage.getRoomBackgroundColor(); 
            }
        }

        /// <summary>
        /// Linear search by id; returns -1 when no header matches.
        /// </summary>
        private int findHeaderIndex(uint headerId)
        {
            int cnt = m_cols.Count;
            for (int i = 0; i < cnt; i++)
            {
                if (m_cols[i].headerId == headerId)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Linear search by id; returns -1 when no row matches.
        /// </summary>
        private int findRowIndex(uint rowId)
        {
            int cnt = m_rows.Count;
            for (int i = 0; i < cnt; i++)
            {
                if (m_rows[i].rowId == rowId)
                    return i;
            }
            return -1;
        }


        /// <summary>
        /// Searches rows in order and returns the first cell with this id, or null if no row has
        /// it.
        /// </summary>
        private TableCell findCell(uint cellId)
        {
            int rowCnt = m_rows.Count;
            for (int row = 0; row < rowCnt; row++)
            {
                TableRow tableRow = m_rows[row];
                TableCell tableCell = tableRow.findCell(cellId);
                if (tableCell != null)
                    return tableCell;
            }
            return null;
        }

        public void OnInsertTableHeader(Guid itemId, uint beforeHeaderId, TableHeader tableHeader)
        {
            // The new column goes before the header with beforeHeaderId. An id that is not found,
            // such as 0, appends it at the end.
            int colIndex = findHeaderIndex(beforeHeaderId);
            if (colIndex > -1 && colIndex < m_cols.Count)
                m_cols.Insert(colIndex, tableHeader);
            else
                m_cols.Add(tableHeader);

            rebuildView();
        }


        public void OnModifyTableHeader(Guid itemId, TableHeader tableHeader)
        {

            // Replaces the header in place at the same index, so column order is kept. An unknown
            // headerId is ignored and causes no redraw.
            int colIndex = findHeaderIndex(tableHeader.headerId);

            if (colIndex > -1 && colIndex < m_cols.Count)
            {
                TableHeader oldHeader = (TableHeader)m_cols[colIndex];
                if (oldHeader != null)
                {
                    m_cols.Remove(oldHeader);
                    oldHeader = null;
                    m_cols.Insert(colIndex, tableHeader);
                    rebuildView();
                }
            }
        }

        public void OnDeleteTableColumns(Guid itemId, List<uint> headerIds)
        {
            // Ids that are not found are skipped; the grid is redrawn once after all removals.
            // Cells for removed headers stay in their rows.
            for (int i = 0; i < headerIds.Count; i++)
            {
                uint headerId = headerIds[i];
                int colIndex = findHeaderIndex(headerId);
                if (colIndex > -1 && colIndex < m_cols.Count)
                {
                    TableHeader oldHeader = (TableHeader)m_cols[colIndex];
                    if (oldHeader != null)
                    {
                        m_cols.Remove(oldHeader);
                        oldHeader = null;
                    }
                }
            }

            rebuildView();

        }

        public void OnTableRowsInserted(Guid itemId, uint beforeRowId, List<uint> rowIds)
        {

            // Every id is placed before the same beforeRowId, so the batch keeps its order.
            // Inserting [5, 6] before 3 turns [1, 3] into [1, 5, 6, 3].
            for (int i = 0; i < rowIds.Count; i++)
            {
                uint rowId = rowIds[i];
                onInsertRow(beforeRowId, rowId);
            }

            rebuildView();
        }


        public void onInsertRow(uint beforeRowId, uint rowId)
        {
            if (beforeRowId == 0)
            {
                onAppendRow(rowId);
                return;
            }

            int rowCnt = m_rows.Count;
            for (int row = 0; row < rowCnt; row++)
            {
                if (m_rows[row].rowId == beforeRowId)
                {
                    TableRow tableRow = new TableRow();
                    tableRow.rowId = rowId;
                    m_rows.Insert(row, tableRow);
                    return;
                }
            }

            onAppendRow(rowId);
        }

        public void onAppendRow(uint rowId)
        {
            TableRow tableRow = new TableRow();
            tableRow.rowId = rowId;
            m_rows.Add(tableRow);
        }

        /// <summary>
        /// Replaces the matching row object at the same index. If no row has that id nothing
        /// changes, but the grid is still redrawn.
        /// </summary>
        public void OnModifyTableRow(Guid itemId, TableRow tableRow)
        {

            int rowCnt = m_rows.Count;
            for (int row = 0; row < rowCnt; row++)
            {
                TableRow oldRow = (TableRow)m_rows[row];
                if (oldRow.rowId == tableRow.rowId)
                {
                    m_rows.Remove(oldRow);
                    oldRow = null;
                    m_rows.Insert(row, tableRow);
                    break;
                }
            }
            rebuildView();
        }

        public void OnDeleteTableRows(Guid itemId, List<uint> rowIds)
        {
            // Each id removes at most one row, the first match. The grid is redrawn once after the
            // whole batch.
            for (int i = 0; i < rowIds.Count; i++)
            {
                uint rowId = rowIds[i];
                OnDeleteTableRow(rowId);
            }

            rebuildView();

        }

        /// <summary>
        /// Removes only the model row and does not redraw, so callers must call rebuildView
        /// afterwards, as OnDeleteTableRows does.
        /// </summary>
        public void OnDeleteTableRow(uint rowId)
        {
            int rowCnt = m_rows.Count;
            for (int row = 0; row < rowCnt; row++)
            {
                TableRow oldRow = (TableRow)m_rows[row];
                if (oldRow.rowId == rowId)
                {
                    m_rows.Remove(oldRow);
                    oldRow = null;
                    break;
                }
            }
        }

        public void OnClearTable(Guid itemId)
        {
            // Empties the cells of every row but keeps all rows and headers, so the table keeps
            // its shape.
            for (int i = m_rows.Count - 1; i >= 0; i--)
            {
                m_rows[i].clearCells();
            }


            rebuildView();
        }

        public void OnUpdateTableCell(Guid itemId, TableCell tableCell)
        {
            // An existing cell with this id is updated in place. Otherwise the cell is added to
            // the row named by its rowId.
            TableCell oldCell = findCell(tableCell.cellId);

            if (oldCell != null)
                oldCell.copyTableCell(tableCell);
            else
                insertCell(tableCell);

            rebuildView();
        }

        /// <summary>
        /// A null cell, or one whose rowId matches no row, is dropped without a log entry. The cell
        /// is appended to the row's cell list.
        /// </summary>
        public void insertCell(TableCell tableCell)
        {
            if (tableCell != null)
            {
                uint rowId = tableCell.rowId;

                int rowIndex = findRowIndex(rowId);
                if (rowIndex > -1 && rowIndex < m_rows.Count)
                {
                    TableRow tableRow = ((TableRow)m_rows[rowIndex]);
                    if (tableRow != null)
                        tableRow.cells.Add(tableCell);
                }
            }
        }
        
        public void OnClearTableCells(Guid itemId, List<uint> cellIds)
        {

            for (int i = 0; i < cellIds.Count; i++)
            {
                // Each id is removed from the first row whose deleteCell reports a match. An id
                // found in no row is only logged.
                bool found = false;

                for (int row = 0; row < m_rows.Count; row++)
                {
                    found = m_rows[row].deleteCell(cellIds[i]);
                    if (found)
                        break;
                }

                if(!found)
                    Logger.DLog(" -- Tablecell not found in clear  -- ");
            }

            // The grid is redrawn once for the whole list, whether or not any cell was found.
            rebuildView();
        
        }
    }
}
