using System;
using System.Collections.Generic;
using Base;
using Base.Content;

namespace Vclient
{
	/// <summary>
	/// A row of the content list: the item of the current folder with its shown name, type text
	/// and icon file.
	/// </summary>
	public class ContentViewModel
	{
		public DBItem Item { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string Image { get; set; }
	}

	/// <summary>
	/// A row of the chat list (ChatCell binds these four).
	/// </summary>
	public class ChatViewModel
	{
		public string Name { get; set; }
		public string Chat { get; set; }
		public string Time { get; set; }
		public string BackgroundColorHex { get; set; }
	}

	/// <summary>
	/// A step of the task list view; ImageSource holds the page's image source.
	/// </summary>
	public class TaskViewModel
	{
		public DBSubItem subItem;
		public DBData subItemData;
		public List<ObjectMsg> m_audioFrames = new List<ObjectMsg>();

		public Guid SubitemId { get; set; }
		public string DataId { get; set; }
		public string StepNumber { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public object ImageSource { get; set; }

		public void setAudioFrames(List<ObjectMsg> aFrames)
		{
			m_audioFrames = aFrames;
		}
	}
}
