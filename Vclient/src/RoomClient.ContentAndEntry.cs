/*
 * Decodes server messages about tables, room entry, room settings, permissions and events, and
 * runs the content browser: a sorted list of view models for the current folder plus a selection
 * state machine. SetCurrentContentItem always records the latest request in nextSelectedItem, but
 * only one change is in flight while requestedSelectedItemChange is set. DisplayItem finishes a
 * change once the item, its data and its sub items are cached, or tells the UI it is waiting; if a
 * newer request arrived meanwhile it clears the flag and re-enters SetCurrentContentItem. GetItem,
 * GetSubItems, GetData and getRoomTree return cached values, or send one GET_ITEM query per id
 * while it is pending and return null or false. Room entry is a handshake: OnConnectedToES sends
 * ENTER_ROOM, and Rcv_OP_ENTER_ROOM records the reply, clears cached content, asks for the room
 * tree, starts TCP and reports the response time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Content;
using static Base.Util;
using Base.Metrics;

namespace Vclient
{
    public partial class RoomClient : Base.IMessageReceiver, IDisposable
    {
        /// <summary>
        /// Reads the item id, the next row id and a row count, then exactly that many uint row ids,
        /// in the order the sender wrote them. A count of zero or below skips the loop and forwards
        /// an empty list.
        /// </summary>
        private void rcv_OP_TABLE_ROWS_INSERTED(Base.ObjectMsg msg)
        {
            Guid itemID = msg.ReadGuid();
            uint nextRowId = msg.ReadUInt32();
            int numRows = msg.ReadInt32();

            List<uint> insertedRows = new List<uint>();
            for (int i = 0; i < numRows; ++i)
            {
                uint rowId = msg.ReadUInt32();
                insertedRows.Add(rowId);
            }

            vclientApi.OnTableRowsInserted(itemID, nextRowId, insertedRows);
        }

        private void rcv_OP_MODIFY_TABLE_ROW(Base.ObjectMsg msg)
        {
            Guid itemID = msg.ReadGuid();
            Base.TableRow row = new Base.TableRow();
            // TableRow.recv consumes the row's own fields, which follow the item guid in the
            // message.
            row.recv(msg); // reads the row

            vclientApi.OnModifyTableRow(itemID, row);
        }

        /// <summary>
        /// Same count-prefixed layout as the insert message: guid, int count, then count uint row
        /// ids. A zero count forwards an empty list.
        /// </summary>
        private void rcv_OP_DELETE_TABLE_ROWS(Base.ObjectMsg msg)
        {
            Guid itemID = msg.ReadGuid();
            int count = msg.ReadInt32();
            List<uint> removedRows = new List<uint>();
            for(int i = 0; i < count; ++i)
            {
                uint rowId = msg.ReadUInt32();
                removedRows.Add(rowId);
            }

            vclientApi.OnDeleteTableRows(itemID, removedRows);
        }

        private void rcv_OP_CLEAR_TABLE(Base.ObjectMsg msg)
        {
            // The message carries only the table's item guid; the whole table is cleared by the
            // API.
            Guid itemID = msg.ReadGuid();
            vclientApi.OnClearTable(itemID);
        }

        private void rcv_OP_UPDATE_TABLE_CELL(Base.ObjectMsg msg)
        {
            Guid itemID = msg.ReadGuid();
            Base.TableCell cell = new Base.TableCell();
            // TableCell.recv consumes the cell's fields that follow the item guid.
            cell.recv(msg); // reads the cell

            vclientApi.OnUpdateTableCell(itemID, cell);
        }

        private void rcv_OP_CLEAR_TABLE_CELLS(Base.ObjectMsg msg)
        {
            Guid itemID = msg.ReadGuid();
            // Count-prefixed list of cell ids, read in the same way as deleted rows.
            int count = msg.ReadInt32();
            List<uint> removedCellIds = new List<uint>();
            for (int i = 0; i < count; ++i)
            {
                uint cellId = msg.ReadUInt32();
                removedCellIds.Add(cellId);
            }

            vclientApi.OnClearTableCells(itemID, removedCellIds);
        }

        /// <summary>
        /// Maps a content type to an icon file name; only eFile looks at the item name. Types not
        /// listed return null, which OnAddContentItem replaces with unknown.png.
        /// </summary>
        private string getIconFileName(string aItemName, CONTENT_TYPE aItemType)
        {
            switch(aItemType)
            {
                case CONTENT_TYPE.eUserFolder:
                    return "folder.png";
                case CONTENT_TYPE.eFileShareFolder:
                    return "sharefolder.png";
                case CONTENT_TYPE.eMail:
                    return "mail.png";
                case CONTENT_TYPE.eBackground:
                    return "thumbnail.png";
                case CONTENT_TYPE.eFile:
                    // A null name skips the extension checks and falls through to list.png.
                    if (aItemName != null)
                    {
                        // EndsWith is case-sensitive, so "Deck.pptx" gives ppt.png but "Deck.PPTX"
                        // matches nothing and gives list.png. No dot is required before the
                        // ending.
                        if (aItemName.EndsWith("ppt") || aItemName.EndsWith("pptx"))
                        {
                            return "ppt.png";
                        }
                        if (aItemName.EndsWith("doc") || aItemName.EndsWith("docx"))
                        {
                            return "doc.png";
                        }
                        if (aItemName.EndsWith("xls") || aItemName.EndsWith("xlsx"))
                        {
                            return "excel.png";
                        }
                        if (aItemName.EndsWith("pdf"))
                        {
                            return "pdf.png";
                        }
                    }

                    // Any file whose name ends in none of the checked letters shows the generic
                    // list icon.
                    return "list.png";
                case CONTENT_TYPE.eWhiteboard:
                    return "textleft.png";
                case CONTENT_TYPE.eMuteMyside:
                    return "list.png";
                case CONTENT_TYPE.eWID:
                    return "wb.png";
                case CONTENT_TYPE.eTimerCenter:
                    return "timerCenter.png";
                case CONTENT_TYPE.eTimerLeft:
                    return "timerLeft.png";
                case CONTENT_TYPE.eSurveyCenter:
                    return "surveyCenter.png";
                case CONTENT_TYPE.eSurveyLeft:
                    return "surveyLeft.png";
                case CONTENT_TYPE.eURL:
                    return "url.png";
                case CONTENT_TYPE.eWebURL:
                    return "url.png";
                case CONTENT_TYPE.eWebURLTour:
                    return "urlTour.png";
                case CONTENT_TYPE.eURLTour:
                    return "urlTour.png";
                case CONTENT_TYPE.eWebContent:
                    return "profile.png";
                case CONTENT_TYPE.eWhiteboardMemTable:
                    return "list.png";
                case CONTENT_TYPE.eMemoryTable:
                    return "table.png";
                case CONTENT_TYPE.eSharedFileURL:
                    return "url.png";
                case CONTENT_TYPE.eSharedAvatarURL:
                    return "profile.png";
                case CONTENT_TYPE.eSharedFileList:
                    return "list.png";
                case CONTENT_TYPE.eSharedFileMemTable:
                    return "table.png";
                case CONTENT_TYPE.eTaskList:
                    return "taskList.png";
                case CONTENT_TYPE.eHostedVideo:
                    return "hostedVideo.png";
                default:
                    return null;
            }
        }

        // make sure we're showing the right model for our current location in the content folders
        public void
        CheckContentModel()
        {
            // Re-syncs the model with the selected item's folder. If the selected item is not
            // cached, GetItem sends a request and nothing changes now. A parent that is not cached
            // also yields null here, after GetItem has requested it.
            Base.Content.DBItem item = GetItem(selectedItem);
            if (item == null)
            {
                return;
            }
            Base.Content.DBItem parent = GetItem(item.parentID);
            // The selected item sits in a user folder other than the one shown, so the model is
            // rebuilt for that folder.
            if(parent != null && parent.type == CONTENT_TYPE.eUserFolder && contentFolder != parent.itemID)
            {
                Base.Logger.DLog("adjusting content model to folder");
                SetModelToFolder(parent.itemID);

                // SetModelToFolder appends items in tree order; sorting by sortIdx restores the
                // display order that prev/next navigation walks. OrderBy keeps ties in their
                // existing order.
                var orderedModel = contentModel.OrderBy(x => x.Item.sortIdx);
                contentModel = orderedModel.ToList();
            }
            // No parent item while a non-root folder is shown: the model is rebuilt for the item's
            // parentID.
            if(parent == null && contentFolder != Guid.Empty)
            {
                Base.Logger.DLog("adjusting content model to root");
                contentFolder = item.parentID;
                SetModelToFolder(contentFolder);

                var orderedModel = contentModel.OrderBy(x => x.Item.sortIdx);
                contentModel = orderedModel.ToList();
            }
        }

        /// <summary>
        /// Selects the item after the current one in the sorted model. There is no wrap-around, so
        /// the last item stays selected, and a current id not in the model does nothing. Example:
        /// model [A, B, Folder] with B current logs and stays on B, since folders stop navigation.
        /// </summary>
        public void SetNextContentItem()
        {
            // Runs first so the indices below refer to the selected item's folder.
            CheckContentModel();
            for (int i = 0; i < contentModel.Count; ++i)
            {
                if (contentModel[i].Item.itemID == GetCurrentContentID())
                {
                    if (i + 1 < contentModel.Count)
                    {
                        if (contentModel[i + 1].Item.type == CONTENT_TYPE.eUserFolder)
                        {
                            Base.Logger.DLog("stopping prev/next actions due to folder");
                        }
                        else
                        {
                            SetCurrentContentItem(contentModel[i + 1].Item.itemID);
                        }
                    }
                    // Break after the first match whether or not a move happened.
                    break;
                }
            }
        }

        /// <summary>
        /// Mirror of SetNextContentItem: the first item stays selected, and a folder before the
        /// current item stops the move.
        /// </summary>
        public void SetPreviousContentItem()
        {
            CheckContentModel();
            for (int i = 0; i < contentModel.Count; ++i)
            {
                if (contentModel[i].Item.itemID == GetCurrentContentID())
                {
                    if (i - 1 >= 0)
                    {
                        if (contentModel[i - 1].Item.type == CONTENT_TYPE.eUserFolder)
                        {
                            Base.Logger.DLog("stopping prev/next actions due to folder");
                        }
                        else
                        {
                            SetCurrentContentItem(contentModel[i - 1].Item.itemID);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Linear scan of the model by item id; true on the first match.
        /// </summary>
        private bool ModelContainsItem(Guid itemId)
        {
            for (int i = 0; i < contentModel.Count; ++i)
            {
                if (contentModel[i].Item.itemID == itemId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes only the first entry with this id and reports whether one was found.
        /// </summary>
        private bool RemoveItemFromModel(Guid itemId)
        {
            for (int i = 0; i < contentModel.Count; ++i)
            {
                if (contentModel[i].Item.itemID == itemId)
                {
                    contentModel.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Upsert into the model. A null item is ignored. The API is notified for every non-null
        /// item, whether or not it belongs to the shown folder.
        /// </summary>
        public virtual void OnAddContentItem(Base.Content.DBItem item)
        {
            if(item == null)
            {
                return;
            }

            // always remove the item first - it may need an update
            RemoveItemFromModel(item.itemID);

            // if the item we're adding is in our current folder
            if(item.parentID == contentFolder && item.type != CONTENT_TYPE.eTaskItem && item.type != CONTENT_TYPE.eTaskViewer)
            {
                // add it to our model
                string iconfile = getIconFileName(item.name, item.type);
                string typestring = vclientApi.getFileTypeAsString(item.name, item.type);
                if(iconfile == null)
                {
                    iconfile = "unknown.png";
                }

                // New entries go to the end. Callers that need display order sort afterwards, as
                // CheckContentModel and OnContentModelChanged do.
                contentModel.Add(new ContentViewModel
                {
                    Item = item,
                    Name = item.name,
                    Type = typestring,
                    Image = iconfile
                });
            }

            vclientApi.OnAddContentItem(item);
        }

        /// <summary>
        /// Rebuilds the model for one folder by replaying every tree item through OnAddContentItem.
        /// Its filter compares against contentFolder, so contentFolder must be set before the
        /// replay.
        /// </summary>
        private void SetModelToFolder(Guid folderId)
        {
            contentFolder = folderId;
            
            // remove all items
            contentModel.Clear();

            // re-add all items for the new folder
            List<Base.Content.DBItem> allItems;
            // Until the room tree has arrived this yields an empty list after sending a tree
            // request, leaving the model empty.
            getRoomTree(out allItems);
            for (int i = 0; i < allItems.Count; ++i)
            {
                // Each replayed item also reaches vclientApi.OnAddContentItem, so a rebuild
                // re-announces the whole tree to the API.
                OnAddContentItem(allItems[i]);
            }
        }
        /// <summary>
        /// Moves the view up one level to the shown folder's parent. If that folder item is not
        /// cached, GetItem requests it and the view stays put for now.
        /// </summary>
        public void contentNavigateBack()
        {
            Base.Content.DBItem folder = GetItem(contentFolder);
            if (folder != null)
            {
                contentFolder = folder.parentID;
                OnContentModelChanged();
            }
        }

        /// <summary>
        /// Starts a selection change. target 0 pairs with centerContentID and target 1 with
        /// leftContentID. aUserInitiated controls whether stop messages and SELECTED_ITEM are sent;
        /// the local display runs either way.
        /// </summary>
        public virtual void SetCurrentContentItem(Guid itemId, byte target = 0, bool aUserInitiated = true)
        {
            // Always recorded first, so a request that arrives while another is in flight is not
            // lost: DisplayItem later re-enters with this value.
            nextSelectedItem = itemId;

            // A change is already in progress; only nextSelectedItem was updated.
            if(requestedSelectedItemChange)
            {
                return;
            }

            requestedSelectedItemChange = true;

            // Clearing this keeps DisplayItem's already-shown shortcut from firing, even when the
            // same item is selected again.
            currentContentID = Guid.Empty;
            selectedItem = itemId;

            // if what we're asking for is a folder, POP UP A FOLDER
            Base.Content.DBItem newcontentitem = GetItem(selectedItem);
            if (newcontentitem != null)
            {
                // if this is a memory table, make sure we don't have its data cached
                // this will force us to download it fresh
                if (newcontentitem.type == CONTENT_TYPE.eMemoryTable)
                {
                    // Dropping the cached data makes GetData miss in DisplayItem and request a
                    // fresh copy.
                    cache.DelData(newcontentitem.dataID);
                }

                // Selecting a folder other than the shown one opens it in the browser instead of
                // displaying it. Selection and the in-flight flag are reset, and no SELECTED_ITEM
                // is sent. Selecting the folder already shown falls through and is handled as an
                // ordinary selection.
                if (newcontentitem.type == CONTENT_TYPE.eUserFolder || newcontentitem.type == CONTENT_TYPE.eFileShareFolder)
                {
                    // new content folder
                    if (contentFolder != newcontentitem.itemID)
                    {
                        contentFolder = newcontentitem.itemID;
                        selectedItem = Guid.Empty;
                        nextSelectedItem = Guid.Empty;
                        requestedSelectedItemChange = false;
                        OnContentModelChanged();
                        return;
                    }
                }

                // These types always go to target 1, whatever the caller passed. An item that is
                // not cached keeps the caller's target.
                if (newcontentitem.type == CONTENT_TYPE.eTimerLeft || newcontentitem.type == CONTENT_TYPE.eSurveyLeft || newcontentitem.type == CONTENT_TYPE.eWebContent)
                {
                    target = 1;
                }
            }

            if (aUserInitiated)
            {
                // Leaving a center survey or timer for different center content sends a stop for
                // it. If the old item is not cached, nothing is stopped.
                if (target == 0 && centerContentID != Guid.Empty && centerContentID != selectedItem)
                {
                    DBItem old = GetItem(centerContentID);
                    if (old != null)
                    {
                        if (old.type == CONTENT_TYPE.eSurveyCenter)
                        {
                            // stop the survey when we click off of it
                            SendSurveyStop(centerContentID);
                        }
                        else if (old.type == CONTENT_TYPE.eTimerCenter)
                        {
                            // stop the timer when we click off of it
                            SendTimerStop(centerContentID);
                        }
                    }
                }
                else if (target == 1 && leftContentID != Guid.Empty && leftContentID != selectedItem)
                {
                    DBItem old = GetItem(leftContentID);
                    if (old != null && newcontentitem != null)
                    {
                        // On the left side a survey is stopped only when replaced by a timer, and
                        // a timer only when replaced by a survey; switching to other left content
                        // leaves them running. Nothing is stopped while the selected item is not
                        // yet cached.
                        if (old.type == CONTENT_TYPE.eSurveyLeft && newcontentitem.type == CONTENT_TYPE.eTimerLeft)
                        {
                            // stop the survey when we click off of it
                            SendSurveyStop(leftContentID);
                        }
                        else if (old.type == CONTENT_TYPE.eTimerLeft && newcontentitem.type == CONTENT_TYPE.eSurveyLeft)
                        {
                            // stop the timer when we click off of it
                            SendTimerStop(leftContentID);
                        }
                    }
                }

                // Tells the server what this client selected and on which side. Sent only for
                // user-initiated changes, after any stop message.
                ObjectMsg msg = new ObjectMsg((ushort)OP_FROM_CLIENT.SELECTED_ITEM);
                msg.SendGuid(selectedItem);
                msg.SendByte(target);
                SendNetworkMessage(msg);

                // Only cached items of these interactive types are reported as opened by this
                // user.
                if (newcontentitem != null)
                {
                    if(newcontentitem.type == CONTENT_TYPE.eTimerCenter
                        || newcontentitem.type == CONTENT_TYPE.eTimerLeft
                        || newcontentitem.type == CONTENT_TYPE.eSurveyCenter
                        || newcontentitem.type == CONTENT_TYPE.eSurveyLeft
                        || newcontentitem.type == CONTENT_TYPE.eWebContent
                        || newcontentitem.type == CONTENT_TYPE.eWebURLTour
                        || newcontentitem.type == CONTENT_TYPE.eURLTour
                        )
                    {
                        vclientApi.onContentItemOpenedByMe(selectedItem, newcontentitem.type);
                    }
                }
            }

            // Reached for every path except opening a new folder.
            DisplayItem();
        }

        /// <summary>
        /// Rebuilds and sorts the model for contentFolder, then notifies the API of both the new
        /// model and the folder.
        /// </summary>
        private void OnContentModelChanged()
        {
            SetModelToFolder(contentFolder);

            // order our content
            var orderedModel = contentModel.OrderBy(x => x.Item.sortIdx);
            contentModel = orderedModel.ToList();

            vclientApi.OnContentModelChanged();
            vclientApi.OnFolderChanged(contentFolder);
        }

        /// <summary>
        /// Returns false here. An override returning true makes DisplayItem skip its already-shown
        /// shortcut and run the full display path.
        /// </summary>
        public virtual bool NeedDisplayData()
        {
            return false;
        }

        /// <summary>
        /// Finishes a pending selection. Each path that completes clears
        /// requestedSelectedItemChange and re-enters SetCurrentContentItem when nextSelectedItem
        /// differs. If the selected item is not cached, nothing happens: GetItem has sent a
        /// request, and the flag stays set, so later SetCurrentContentItem calls only record
        /// nextSelectedItem.
        /// </summary>
        public virtual void DisplayItem()
        {
            // The item is already on screen: only close out the request and chase any newer one.
            if (selectedItem != Guid.Empty && selectedItem == currentContentID && !NeedDisplayData())
            {
                requestedSelectedItemChange = false;
                if (selectedItem != nextSelectedItem)
                {
                    SetCurrentContentItem(nextSelectedItem);
                }
                return;
            }

            // An empty selection shows an eError placeholder with empty data and clears the center
            // slot.
            if (selectedItem == Guid.Empty)
            {
                DBItem item = new DBItem();
                // selectedItem is Guid.Empty here, so the placeholder carries an empty id.
                item.itemID = selectedItem;
                item.type = CONTENT_TYPE.eError;
                DBData data = new DBData();
                currentContentID = selectedItem;

                centerContentID = Guid.Empty;
                m_centerContentType = CONTENT_TYPE.eError;

                vclientApi.OnDisplayData(item, data);
                requestedSelectedItemChange = false;

                if (selectedItem != nextSelectedItem)
                {
                    SetCurrentContentItem(nextSelectedItem);
                }
                return;
            }

            DBItem itemNow = GetItem(selectedItem);
            if (itemNow != null)
            {
                // On the shown folder: nothing is displayed. If a newer request is waiting, switch
                // to it. Otherwise execution continues to the data checks below.
                if (itemNow.type == CONTENT_TYPE.eUserFolder || itemNow.type == CONTENT_TYPE.eFileShareFolder)
                {
                    // on a folder. set current data to none
                    currentContentID = Guid.Empty;

                    centerContentID = Guid.Empty;
                    m_centerContentType = CONTENT_TYPE.eError;
                    requestedSelectedItemChange = false;

                    if (selectedItem != nextSelectedItem)
                    {
                        SetCurrentContentItem(nextSelectedItem);
                        return;
                    }
                }

                // there should be data for anything that's not a folder
                DBData currentData = null;
                // Only eUserFolder skips the data lookup; eFileShareFolder items still ask GetData
                // for their data block.
                if (itemNow.type != CONTENT_TYPE.eUserFolder)
                {
                    currentData = GetData(itemNow.dataID, itemNow.type);
                }

                bool needData = currentData == null;
                if(itemNow.type == CONTENT_TYPE.eUserFolder)
                {
                    needData = false;
                }

                // Requested alongside the data, so both queries can be outstanding at once.
                List<DBSubItem> subItems = GetSubItems(selectedItem);

                // Sub items count as present only once their id is in subItemsHaveLatest;
                // GetSubItems returns null until then.
                bool needSubItems = !subItemsHaveLatest.Contains(selectedItem);

                // we're processing a folder. do we need data?
                if (needData || needSubItems)
                {
                    // The flag stays set while waiting, so new selections are queued in
                    // nextSelectedItem rather than started.
                    vclientApi.OnWaitingToDisplayItem(itemNow);
                }
                else
                {
                    // Cleared before the possible re-entry below; otherwise SetCurrentContentItem
                    // would return at once.
                    requestedSelectedItemChange = false;

                    if (selectedItem != nextSelectedItem)
                    {
                        // A newer selection arrived while this one loaded, so it is started
                        // instead of showing this one.
                        SetCurrentContentItem(nextSelectedItem);
                    }
                    else
                    {
                        currentContentID = selectedItem;

                        // The item's type picks the left or center slot. Example: an eTimerLeft
                        // item sets leftContentID and leaves the center slot unchanged.
                        if (itemNow.type == CONTENT_TYPE.eTimerLeft || itemNow.type == CONTENT_TYPE.eSurveyLeft || itemNow.type == CONTENT_TYPE.eWebContent)
                        {
                            leftContentID = selectedItem;
                            m_leftContentType = itemNow.type;
                        }
                        else
                        {
                            centerContentID = selectedItem;
                            m_centerContentType = itemNow.type;
                        }

                        vclientApi.OnDisplayData(itemNow, currentData);
                        vclientApi.OnContentSubitemsDownloaded(itemNow.itemID, subItems);
                    }
                }
            }
        }

        // try to get data, send request if not in cache
        public Base.Content.DBItem
        GetItem(Guid itemId)
        {
            // Cache hit returns at once. On a miss, a COLUMNS_ID_LIST query is sent only if the id
            // is not already in pendingItemQueries. Every miss returns null, so callers must cope
            // with null and try again later.
            DBItem item = cache.GetItem(itemId);
            if(item != null)
            {
                return item;
            }

            // We don't have this datablock, so ask the server for it (so long as we aren't already waiting for it)
            if(pendingItemQueries.Contains(itemId))
            {
                return null;
            }
            pendingItemQueries.Add(itemId);
            ObjectMsg msg = new ObjectMsg((ushort)OP_FROM_CLIENT.GET_ITEM);
            msg.SendUInt16((ushort)DB_QUERY_TYPE.COLUMNS_ID_LIST);
            msg.SendGuid(itemId);
            SendNetworkMessage(msg);

            return null;
        }

        public List<Base.Content.DBSubItem> 
            GetSubItems(Guid _itemID)
        {
            // The cache is consulted only after the id is in subItemsHaveLatest, so a partial
            // cached list is never returned.
            if (subItemsHaveLatest.Contains(_itemID))
            {
                return cache.GetSubItems(_itemID);
            }

            // We don't have these sub items, so ask the server for them (so long as we aren't already waiting for them)
            if (pendingSubItemQueries.Contains(_itemID))
            {
                return null;
            }

            // Marked pending before sending, so repeat misses return null without another
            // SUBITEM_ID_LIST message.
            pendingSubItemQueries.Add(_itemID);
            ObjectMsg msg = new ObjectMsg((ushort)OP_FROM_CLIENT.GET_ITEM);
            msg.SendUInt16((ushort)DB_QUERY_TYPE.SUBITEM_ID_LIST);
            msg.SendGuid(_itemID);
            SendNetworkMessage(msg);

            return null;
        }

        public Base.Content.DBData 
            GetData(Guid _dataID, CONTENT_TYPE _type, bool _askServerOnFail = true)
        {
            // A cache hit returns the block. With _askServerOnFail false, a miss just returns null
            // without touching the network.
            DBData data = cache.GetData(_dataID, _type, DBData.ImmutableObject(_type));
            if(data != null)
            {
                return data;
            }
            else if (_askServerOnFail)
            {
                if (pendingDataQueries.Contains(_dataID))
                {
                    return null;
                }
                pendingDataQueries.Add(_dataID);
                CONTENT_TYPE requestType = _type;
                // eWID data is requested as eBackground.
                if (requestType == CONTENT_TYPE.eWID)
                {
                    requestType = CONTENT_TYPE.eBackground;
                }
                ObjectMsg msg = new ObjectMsg((ushort)OP_FROM_CLIENT.GET_ITEM);
                // Field order: query type, data id, requested type, then an int32 zero.
                msg.SendUInt16((ushort)DB_QUERY_TYPE.FULL_BLOCK_ID);
                msg.SendGuid(_dataID);
                msg.SendUInt16((ushort)requestType);
                msg.SendInt32(0);
                SendNetworkMessage(msg);
            }

            return null;
        }

        /// <summary>
        /// Builds ENTER_ROOM from the user record and the room fields. The field order below must
        /// match what the server reads.
        /// </summary>
        private void OnConnectedToES()
        {
            m_logger.DLog("OnConnectedToES rId {0}, roomName {1}", this.roomId, this.defaultRoomName);

            // Defaults: entered by click into a meeting room.
            m_roomEnterType = Base.Util.RoomEnterType.ENTER_ROOM_BY_CLICK;
            m_roomType = Base.Util.RoomType.ROOM_MEETING;

            // A non-empty quick key marks the entry as a quick invite.
            if (quickKey != null && quickKey.Length > 0)
            {
                m_roomEnterType = Base.Util.RoomEnterType.ENTER_ROOM_BY_QUICK_INVITE;
            }

            // Media and app invites override the quick-key choice, switch the room type to
            // MEDIA_ROOM and copy the chat buddy id into both fields.
            if (m_userRecord.roomEnterType == RoomEnterType.ENTER_ROOM_BY_ACCEPT_MEDIA_INVITE
                || m_userRecord.roomEnterType == RoomEnterType.ENTER_ROOM_BY_MEDIA_INVITE
                || m_userRecord.roomEnterType == RoomEnterType.ENTER_ROOM_BY_APP_INVITE)
            {
                m_roomEnterType = m_userRecord.roomEnterType;
                m_roomType = RoomType.MEDIA_ROOM;
                m_inviteeId = m_userRecord.chatBuddyId;
                m_chatBuddyId = m_userRecord.chatBuddyId;
            }

            ObjectMsg msg = new ObjectMsg((ushort)OP_FROM_CLIENT.ENTER_ROOM);
            msg.SendString(roomEntryToken);
            msg.SendString(m_userRecord.displayName);
            msg.SendUInt64(roomId);
            msg.SendUInt64(eventId);

            msg.SendInt32((int)m_roomType);
            msg.SendInt32((int)m_roomEnterType);
            msg.SendString(defaultRoomName);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendString(m_userRecord.email);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.myImageTimeStamp);
            msg.SendByte((byte)(m_userRecord.platformCode));
            msg.SendString(Util.MyRoomVersion);
            msg.SendString(m_userRecord.lang);
            msg.SendString(m_userRecord.clientTimezone);
            msg.SendByte((byte)(meetingRole));
            // The permission count goes as one byte, followed by the raw permission bytes only
            // when the count is above zero.
            msg.SendByte((byte)permissionCount);
            if (permissionCount > 0)
            {
                msg.SendBytes(permissions, permissionCount);
            }
            UserSetting.SendSettings(userSettings, ref msg);
            msg.SendByte((byte)(m_userRecord.clientType));
            SendNetworkMessage(msg);
            // Runs after ENTER_ROOM is queued, so each entry begins with P2P mode off.
            TurnOffP2Pmode(); // always start off in no-p2p mode since it should default to turned off on the web app now
        }

        /// <summary>
        /// Handles the server's ENTER_ROOM reply. It stops the connect timer, then reads in order
        /// the room id, name, UDP port, room token and server name.
        /// </summary>
        private void Rcv_OP_ENTER_ROOM(Base.ObjectMsg msg)
        {
            if (m_rmConnectTimer != null) m_rmConnectTimer.Stop();
            roomId = msg.ReadUInt64();
            string name = msg.ReadString();
            // An empty name keeps the name sent in the request.
            if (name.Length > 0)
                defaultRoomName = name;
            m_roomUdpPort = msg.ReadUInt16();

            roomToken = msg.ReadGuid();		// shared secret known by the RM and the user

            m_friendly_name = msg.ReadString(); // debugging, RM Server Name
            // Saved in the user record as OldRoomToken.
            m_userRecord.OldRoomToken = roomToken;

            m_logger.DLog("ENTER ROOM success (ES {0}, roomId {1}, roomName {2}, svr {3})", ES, roomId, defaultRoomName, m_friendly_name);

            vclientApi.OnEnterRoom();

            int enterRoomEndTicks = Environment.TickCount;

            // clear all items in the case that we're resetting the connection to the RM
            vclientApi.OnDeleteAllData();
            cache.DeleteAll();

            // wait to send the sync msg until we're in the room
            // to get the room tree, we have to sync
            List<DBItem> allItems;
            getRoomTree(out allItems);

            // start connecting over TCP
            StartRoomTcpCipher();

            // TickCount is in milliseconds. Timing is reported only when a start was recorded and
            // the end is later, which skips a TickCount wrap. Example: start 1,000, end 4,500 →
            // 3,500 ms sent as a metric. Anything over 900,000 ms (15 minutes) is logged as a
            // warning instead.
            if (enterRoomStartTicks > 0 && enterRoomStartTicks < enterRoomEndTicks)
            {
                int responseTimeMilliseconds = enterRoomEndTicks - enterRoomStartTicks;
                if (responseTimeMilliseconds > 60000 * 15)
                {
                    m_logger.Log(LogSeverity.Warn, LogCategory.Default,
                        string.Format("Enter room response time = {0} milliseconds will not be reported because it's too long (more than 15 minutes).", responseTimeMilliseconds));
                }
                else
                {
                    SendMetric(new MetricValue(Id.ECD_VCLI_ENTER_ROOM_RESPONSE_TIME, responseTimeMilliseconds));
                }
            }
            // Reset so a later entry reply is not timed against this start.
            enterRoomStartTicks = 0;

            SendCodecInfo(); // send the supported codecs over UDP then resend over TCP when TCP connects
        }

        private void UpdateImageThemeItem(ImageInfo info)
        {
            // Replace-or-append by image id: the first match is removed and the new record goes to
            // the end. The count is captured once, which is safe because the loop breaks right
            // after RemoveAt.
            for (int i = m_roomImages.Count(), j = 0; j < i; j++)
            {
                if (m_roomImages[j].m_imageId == info.m_imageId)
                {
                    m_roomImages.RemoveAt(j);
                    break;
                }
            }
            m_roomImages.Add(info);
        }

        /// <summary>
        /// Copies already-downloaded bytes from an old record into the matching current entry. This
        /// happens only if the old record has data and the timestamps are equal, so a changed image
        /// keeps no stale bytes.
        /// </summary>
        private void UpdateImageThemeData(ImageInfo old_record)
        {
            for (int i = m_roomImages.Count(), j = 0; j < i; j++)
            {
                if (m_roomImages[j].m_imageId == old_record.m_imageId)
                {
                    if (old_record.m_len > 0 && old_record.m_data != null && m_roomImages[j].m_timestamp == old_record.m_timestamp)
                    {
                        m_roomImages[j].SetBytes(old_record.m_len, old_record.m_data);
                    }
                    break;
                }
            }
        }

        private void CacheImageInfo(ImageInfo info)
        {
        }

        private bool ReadImageInfoFromCache(ImageInfo info)
        {
            return false;
        }

        private void RequestMissingThemeData()
        {
            // Each record still lacking bytes that ReadImageInfoFromCache does not fill gets its
            // own GET_ROOM_IMAGE request, keyed by room, user and image id.
            for (int idx = m_roomImages.Count(), i = 0; i < idx; i++)
            {
                ImageInfo record = m_roomImages[i];
                if (record.m_len < 1 || record.m_data == null)
                {
                    if (!ReadImageInfoFromCache(record))
                    {
                        ObjectMsg msg = new ObjectMsg((ushort)OP_FROM_CLIENT.GET_ROOM_IMAGE);
                        msg.SendUInt64(roomId);
                        msg.SendUInt64(m_userRecord.userId);
                        msg.SendString(record.m_imageId);
                        SendNetworkMessage(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an image header in the same layout as the packed entries in ROOM_SETTINGS, then a
        /// uint32 length and that many bytes.
        /// </summary>
        private void rcv_OP_GET_ROOM_IMAGE_RESP(ObjectMsg msg)
        {
            ulong roomId_ = msg.ReadUInt64();
            ulong userId = msg.ReadUInt64();
            string imageId = msg.ReadString();
            ulong timestamp = msg.ReadUInt64();
            byte b = msg.ReadByte();
            byte w = msg.ReadByte();
            byte centered = msg.ReadByte();
            UInt16 image_w = msg.ReadUInt16();
            UInt16 image_h = msg.ReadUInt16();
            string file = msg.ReadString();

            // A zero length drops the response without touching the theme. A length above
            // int.MaxValue turns negative in the cast and is dropped the same way.
            int len = (int)msg.ReadUInt32();
            if (len > 0)
            {
                byte[] data = msg.ReadBytes(len);
                ImageInfo info = new ImageInfo(imageId, timestamp, b, w, centered, image_w, image_h, file);
                info.SetBytes(len, data);
                CacheImageInfo(info);
                // Replaces any record with the same image id, so the byte-less entry from
                // ROOM_SETTINGS gives way to this complete one.
                UpdateImageThemeItem(info);
                vclientApi.UpdateRoomTheme(); // increment the theme iteration so the GUI knows to reload the background images
            }
        }

        /// <summary>
        /// Fixed fields come first, then optional trailing sections, each guarded by HasMoreBytes.
        /// The sections must arrive in this order, because each read assumes every earlier section
        /// was present.
        /// </summary>
        private void Rcv_OP_ROOM_SETTINGS(Base.ObjectMsg msg)
        {

            string voice = msg.ReadString();
            msg.ReadByte();
            ulong ul1 = msg.ReadUInt64();
            UInt16 u16 = msg.ReadUInt16();
            ulong fileLimit = msg.ReadUInt64();
            // The file size limit is handed to the cache.
            cache.setContentLimit(fileLimit);

            // Overwritten directly from the server.
            currentContentID = msg.ReadGuid();

            if (msg.HasMoreBytes())
            {
                // The recording limit is read only when startup content was present, since it is
                // nested inside that check.
                startupContentID = msg.ReadGuid();
                if (msg.HasMoreBytes())
                {
                    m_maxRecordingMinutes = msg.ReadUInt16();
                }
            }
            if (msg.HasMoreBytes())
            {
                // m message. RM specific data fields
                ulong M = msg.ReadUInt64();
            }

            UInt16 packed_image_count = 0;
            if (msg.HasMoreBytes())
            {
                packed_image_count = msg.ReadUInt16();
            }
            
            List<ImageInfo> roomImages = new List<ImageInfo>();
            // Packed entries carry image metadata but no bytes. Two uint64 fields are read past
            // before the image id.
            for (int i = 0; i < packed_image_count; i++)
            {
                msg.ReadUInt64();

                msg.ReadUInt64();	// roomServiceId;
                string imageId = msg.ReadString();
                // rest is same as the GET ROOM IMAGE call
                ulong timestamp = msg.ReadUInt64();
                byte b = msg.ReadByte();
                byte w = msg.ReadByte();
                byte centered = msg.ReadByte();
                UInt16 image_w = msg.ReadUInt16();
                UInt16 image_h = msg.ReadUInt16();
                string file = msg.ReadString();
                ImageInfo info = new ImageInfo(imageId, timestamp, b, w, centered, image_w, image_h, file);
                roomImages.Add(info);
            }

            UInt16 packed_colors_count = 0;
            if (msg.HasMoreBytes())
            {
                packed_colors_count = msg.ReadUInt16();
            }

            List<ColorInfo> roomColors = new List<ColorInfo>();
            // Five bytes per color, passed to ColorInfo in wire order.
            for (int i = 0; i < packed_colors_count; i++)
            {
                byte b1 = msg.ReadByte();
                byte g = msg.ReadByte();
                byte r3 = msg.ReadByte();
                byte r4 = msg.ReadByte();
                byte b = msg.ReadByte();
                ColorInfo info = new ColorInfo(b1, g, r3, r4, b);
                roomColors.Add(info);
            }


            // optional to get the movie status and willing sync info along with it
            // does it have movie data fields m-message?
            if (msg.HasMoreBytes())
            {
                bool enableChromaKey = msg.ReadBool();
                MoviePlayerPosition pos = (MoviePlayerPosition)msg.ReadByte();
                MoviePlayerState state = (MoviePlayerState)msg.ReadByte();
                int volume = msg.ReadInt32();

                ContentPosition contentPosition = (ContentPosition)msg.ReadByte();

                vclientApi.OnMoviePosition(pos);
                vclientApi.OnMovieState(state);
                vclientApi.OnMovieEnableGreenScreen(enableChromaKey);
                float volumeAsPercent = volume / 100.0f;
                vclientApi.OnMovieSetVolume(volumeAsPercent);
                vclientApi.OnContentPosition(contentPosition);
            }

            // The new image list replaces the old one, and then bytes are carried over from old
            // records with matching timestamps. Example: old A at ts 5 with bytes and new A at ts
            // 5 keeps its bytes; new A at ts 6 is fetched again below.
            m_roomColors = roomColors;
            var oldImages = m_roomImages;
            m_roomImages = roomImages;

            {
                int count = oldImages.Count();
                for (int i = 0; i < count; i++)
                {
                    ImageInfo record = oldImages[i];
                    UpdateImageThemeData(record);
                }
            }

            // Run after the carry-over, so only images without bytes are requested.
            RequestMissingThemeData();
            vclientApi.OnRoomSettings();
            vclientApi.UpdateRoomTheme();
        }

        // new user permission system
        private void rcv_OP_SET_ROOM_PERMISSIONS(Base.ObjectMsg msg)
        {
            // The user id is read, but the updates below always apply to the local user:
            // m_userRecord and that user's entry from FindUser.
            ulong userId = msg.ReadUInt64();
            MeetingRoleType meetingRole = (MeetingRoleType)msg.ReadByte();

            // A role change on either record triggers OnMeetingRoleChanged at the end.
            bool firePermissionsChanged = false;
            if(m_userRecord.currentMeetingRole != meetingRole)
            {
                // the user's meeting role changed (probably modrated)
                m_userRecord.SetCurrentMeetingRole(meetingRole);
                firePermissionsChanged = true;
            }

            UserRecord rec = FindUser(m_userRecord.userId);
            if(rec != null && rec.currentMeetingRole != meetingRole)
            {
                rec.SetCurrentMeetingRole(meetingRole);
                firePermissionsChanged = true;
            }
            // Permissions are replaced wholesale. A zero count leaves the field null, makes no
            // SetRoomPermissions call, and raises no OnPermissionsChanged.
            byte count = msg.ReadByte();
            permissionCount = count;
            permissions = null;
            if (permissionCount > 0)
            {
                permissions = new byte[count];
                permissions = msg.ReadBytes(count);
                rec?.SetRoomPermissions(permissions, count);
                m_userRecord.SetRoomPermissions(permissions, count);
            }

            // Settings are cleared first, so the list ends up holding only what this message
            // carries.
            m_userRecord.userSettings.Clear();
            UserSetting.ReadSettings(m_userRecord.userSettings, ref msg);

            if (permissionCount > 0)
            {
                vclientApi.OnPermissionsChanged();
            }

            if (firePermissionsChanged)
            {
                vclientApi.OnMeetingRoleChanged(m_userRecord.userId, meetingRole);
            }
        }

        /// <summary>
        /// Updates any user's role and permissions. The local permission fields change only when
        /// the target is the local user and the count is above zero.
        /// </summary>
        private void rcv_OP_MEETING_ROLE_CHANGED(Base.ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            UserRecord userRecord = FindUser(userId);
            MeetingRoleType meetingRole = (MeetingRoleType)msg.ReadByte();

            bool firePermissionsChanged = false;
            // The role event fires only when the user is found and the role differs; a user not in
            // the list gets no event.
            if (userRecord != null && userRecord.currentMeetingRole != meetingRole)
            {
                // the user's meeting role changed (probably modrated)
                userRecord.SetCurrentMeetingRole(meetingRole);
                firePermissionsChanged = true;
            }

            byte perm_count = msg.ReadByte();
            byte[] permissions = null;
            if (perm_count > 0)
            {
                permissions = new byte[perm_count];
                permissions = msg.ReadBytes(perm_count);
                userRecord?.SetRoomPermissions(permissions, perm_count);

                // The local user's copy is replaced and the API notified. A zero count leaves the
                // previous local permissions in place.
                if (userId == m_userRecord.userId)
                {
                    // new permission packet for this user
                    this.permissions = null;
                    this.permissionCount = perm_count;
                    this.permissions = permissions;
                    m_userRecord.SetRoomPermissions(permissions, perm_count);
                    vclientApi.OnPermissionsChanged();
                }
            }

            // Keeps m_userRecord in step when it is a separate object from the FindUser entry; on
            // its own this raises no event.
            if (userId == m_userRecord.userId && m_userRecord.currentMeetingRole != meetingRole)
            {
                m_userRecord.SetCurrentMeetingRole(meetingRole);
            }

            if (firePermissionsChanged)
            {
                vclientApi.OnMeetingRoleChanged(userId, meetingRole);
            }
        }

        /// <summary>
        /// Messages for other users are read and ignored. For the local user only video and audio
        /// overrides are tracked, and the API hears of a change only when the stored state actually
        /// differs.
        /// </summary>
        private void rcv_OP_OVERRIDE_PERMISSION_CHANGED(Base.ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();

            RoomPermissions overrideType = (RoomPermissions)msg.ReadByte();
            PermState overrideState = (PermState)msg.ReadByte();

            if (userId == m_userRecord.userId)
            {
                bool fireoverridePermissionsChanged = false;
                if (overrideType == RoomPermissions.RP_VIDEO_STATE && overrideVideoPerm != overrideState)
                {
                    fireoverridePermissionsChanged = true;
                    overrideVideoPerm = overrideState;
                }
                if (overrideType == RoomPermissions.RP_AUDIO_STATE && overrideMicPerm != overrideState)
                {
                    fireoverridePermissionsChanged = true;
                    overrideMicPerm = overrideState;
                }
                if (fireoverridePermissionsChanged)
                {
                    vclientApi.OnPermissionsChanged();
                }
            }
        }

        /**** Event messaging ****/
        private void rcv_OP_EVENT_INFO(Base.ObjectMsg msg)
        {
            // Fields are decoded in wire order and passed straight to the API.
            ulong roomId = msg.ReadUInt64();
            ulong eventId = msg.ReadUInt64();
            string eventName = msg.ReadString();
            int eventBoolInfo = msg.ReadInt32();
            string eventLink = msg.ReadString();
            short refreshRate = msg.ReadInt16();

            vclientApi.OnEventInfo(roomId, eventId, eventName, eventBoolInfo, eventLink, refreshRate);
        }

        private void rcv_OP_EVENT_END(Base.ObjectMsg msg)
        {
            ulong roomId = msg.ReadUInt64();
            ulong eventId = msg.ReadUInt64();
            // The end type arrives as one byte and is cast to EndEventMsgType.
            EndEventMsgType end_type = (EndEventMsgType)msg.ReadByte();
            int eventEndInfo = msg.ReadInt32();

            vclientApi.OnEventEnd(roomId, eventId, end_type, eventEndInfo);
        }

        private void rcv_OP_EVENT_DELETED(Base.ObjectMsg msg)
        {
            // Carries only the room and event ids.
            ulong roomId = msg.ReadUInt64();
            ulong eventId = msg.ReadUInt64();

            vclientApi.OnEventDeleted(roomId, eventId);
        }

        private bool getRoomTree(out List<DBItem> list)
        {
            // A received tree (an empty room's too) is returned at once; before one arrives this
            // starts the startup timer and asks the server, returning false with the empty list.
            list = cache.GetRoomTree();
            // treeReceived distinguishes an empty room from a tree that has not arrived yet.
            if (list.Count > 0 || cache.treeReceived)
            {
                return true;
            }
            // if we don't have the room tree, ask the server
            contentStartUpTime.Start();

            // The GET_ROOM_TREE query has no arguments. Nothing here suppresses repeats, so each
            // call made before the tree arrives sends another request.
            ObjectMsg msg = new ObjectMsg((ushort)OP_FROM_CLIENT.GET_ITEM);
            msg.SendUInt16((ushort)DB_QUERY_TYPE.GET_ROOM_TREE);
            SendNetworkMessage(msg);

            return false;
        }
    }
}
