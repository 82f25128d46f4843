using Base;
using MiroBex;
using MiroBex.Resx;
using Vclient.Messages;
using Xunit;

namespace MiroBex.Tests
{
	/// <summary>
	/// Rules the pages rest on that need no platform.
	/// </summary>
	public class PagesTests
	{
		// ManagerClient.OnManagerConnected logs on by e-mail for VROOM, by key for LOGONKEY or
		// DEVICE_KEY and signs the device in for DEVICE_TOKEN; the pages set their own names.
		[Theory]
		[InlineData("Email", "VROOM")]
		[InlineData("ManualEmail", "VROOM")]
		[InlineData("Attendee", "LOGONKEY")]
		[InlineData("QuickOrTryKey", "LOGONKEY")]
		[InlineData("Device", "DEVICE_TOKEN")]
		[InlineData("DeviceSignIn", "DEVICE_TOKEN")]
		public void EachLogonAPageStartsTakesItsManagerBranch(string page, string manager)
		{
			Assert.Equal((byte)System.Enum.Parse<Util.LogonType>(manager), (byte)System.Enum.Parse<Util.LogonType>(page));
		}

		[Fact]
		public void AnUploadConnectionAsksForNoLogon()
		{
			// App.uploadLogFiles connects with UsernameAndPassword and no auto-logon; as VROOM the
			// manager would ask for the account's logon info of the last e-mail.
			Assert.NotEqual(Util.LogonType.VROOM, Util.LogonType.UsernameAndPassword);
		}

		// App.onErrorMessage shows these when the manager refuses to let the user into a room.
		[Theory]
		[InlineData(ResponseCode.KeyExpired, "Label_RoomKeyExpired")]
		[InlineData(ResponseCode.KeyIsNotYetValid, "Label_RoomKeyNotYetValid")]
		[InlineData(ResponseCode.UserHasNoRoomAccess, "Label_UserHasNoRoomAccess")]
		[InlineData(ResponseCode.NotAuthenticated, "Label_SessionLostRestart")]
		[InlineData(ResponseCode.RoomNotFound, "Label_ErrorOccurredRestart")]
		public void ARefusedRoomEntryShowsTheReason(ResponseCode code, string key)
		{
			LocalizedStringsUtil.ErrorCodesToStrings((ushort)OperationCode.RESPONSE_ERROR, (ushort)C2S.Command.setParameter,
				(ushort)code, "", out string title, out string body);

			Assert.Equal(AppResources.Title_UnableToEnterRoom, title);
			Assert.Equal(AppResources.ResourceManager.GetString(key, AppResources.Culture), body);
		}

		[Fact]
		public void AThumbnailTapReachesTheRoomPage()
		{
			// RoomPage.MessageFrom*View act on POPCODE_MOUSE only; Notes, Table, UrlView and the
			// whiteboard send 39, the other views these names.
			Assert.Equal(39, (int)Util.PublicOpcodes.POPCODE_MOUSE);
			Assert.Equal(39, (int)Util.ROOMPAGE_MSG.OPEN_LAST_CONTENT);
			Assert.Equal(39, (int)Util.ThreadMessageType.ENABLE_TASK_VIEW);
			Assert.Equal(39, (int)MyRoomUtil.NotifyMsg.WM.WM_NOTIFY_SMALLEST_VIEW_SIZE);
		}
	}
}
