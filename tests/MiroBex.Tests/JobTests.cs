using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content.PM;
using Base;
using Base.Content;
using MiroBex.Host;
using RoomServer;
using Vclient;
using Xamarin.Forms;
using Xunit;
using Client = MiroBex.Tests.VclientTests.Client;

namespace MiroBex.Tests
{
	/// <summary>
	/// The app's jobs as a person does them: MainActivity started on the stand-in host, the screen
	/// read and typed on through the host's driver, the stand-in server as the peer and Alice (a
	/// client-library user) as the other person in the room. The glasses build (Util.IsVRG) signs
	/// the device in; e-mail and room-key log-on are the phone build's.
	/// </summary>
	public class JobTests : IDisposable
	{
		private readonly Server m_server;

		// Each job gets a server of its own, fresh from the data file.
		public JobTests()
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "MiroBex.sln")))
			{
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			}
			m_server = new Server(Path.Combine(AppContext.BaseDirectory, "data.json"), Path.Combine(root, "stubs", "RoomServer", "ca"), Path.Combine(Path.GetTempPath(), "mirobex-jobs-logs"));
			m_server.Start();
			Environment.SetEnvironmentVariable(ServerInfo.ManagerSetting, "localhost:" + m_server.ManagerPort);
			PackageManager.AnswerRequests = true;
		}

		public void Dispose()
		{
			Util.IsVRG = true;
			PackageManager.AnswerRequests = null;
			m_server.Stop();
		}

		// Starts the app on a device of its own (settings and data folders), holding the device token if given.
		private static HostSession Start(string deviceToken = "device-token-0001", string settings = null)
		{
			settings = settings ?? Path.Combine(Path.GetTempPath(), "mirobex-jobs-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable(VSettings.FolderSetting, settings);
			Environment.SetEnvironmentVariable("ANDROID_DATA", settings);
			if (deviceToken != null)
			{
				IVSettings s = VSettings.load(false);
				s.DeviceToken = deviceToken;
				s.SaveSettings();
			}
			return new HostSession();
		}

		// The glasses of the server's data file sign in with their token and, as the only room of
		// their organisation, enter Field Support at once (the room page shows before its link is up).
		private static HostSession InTheRoom()
		{
			HostSession app = Start();
			app.WaitFor("Welcome to Field Support");
			return app;
		}

		private static HostSession Phone()
		{
			Util.IsVRG = false;
			return Start(null);
		}

		private static void LogOn(HostSession app, string email, string password)
		{
			app.WaitFor("emailEntry");
			app.Type("emailEntry", email);
			app.Tap("buttonVerifyEmail");
			app.WaitFor("passwordEntry");
			app.Type("passwordEntry", password);
			app.Tap("buttonVerifyPassword");
		}

		// Alice logs on and enters Field Support too.
		private static Client Alice()
		{
			Client alice = Client.LogOn("alice@example.com", "alice-pass");
			alice.Events.Wait("OnRoomModelChanged");
			alice.EnterRoom(5002);
			return alice;
		}

		private static void Menu(HostSession app, string item)
		{
			app.Tap("buttonMore");
			app.Tap(item);
		}

		// Alice puts an item into the room; the glasses open it from their content list, which they then close.
		private static void Open(HostSession app, Client alice, string name, CONTENT_TYPE type, byte[] data)
		{
			alice.loop.Run(() => alice.rc.DataToContent(Guid.NewGuid(), name, type, data, null, 0, 0));
			Open(app, name);
		}

		private static void Open(HostSession app, string name)
		{
			Menu(app, "Content");
			app.WaitFor(name);
			app.Tap(name);
			app.WaitFor("thumbButtonClose");
			app.Back();
		}

		private static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
		}

		// The key the registration popup shows, which the person gives to the portal admin.
		private void Register(HostSession app, uint organisation)
		{
			string key = Regex.Match(app.WaitFor("lbl_registrationKeyValue"), "lbl_registrationKeyValue +label +\"(\\w+)\"").Groups[1].Value;
			m_server.Command("register " + key + " " + organisation);
			app.WaitFor("Complete registration");
			app.Tap("btn_accept");
		}

		private static byte[] Blob(Action<ObjectMsg> write)
		{
			ObjectMsg m = new ObjectMsg(0);
			write(m);
			m.FinishSend();
			return m.ToByteArray(out int n).Take(n).ToArray();
		}

		[Fact]
		public void ANewDeviceShowsARegistrationKeyAndIsSignedInOnceRegistered()
		{
			using (HostSession app = Start(null))
			{
				app.WaitFor("Register device");
				Register(app, 1);
				app.WaitFor("(RoomPage)");
				Assert.False(string.IsNullOrEmpty(VSettings.load(false).DeviceToken));
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void RegistersWithASecondOrganisationAndChoosesIt()
		{
			using (HostSession app = Start(null))
			{
				Register(app, 1);
				app.WaitFor("buttonBack");
				app.Tap("buttonBack");
				app.WaitFor("Leave the room?");
				app.Answer("OK");
				app.WaitFor("(HomePage)");
				app.Tap("btnContextMenu");
				app.Tap("Get device registration key");
				Register(app, 2);
				// the list comes on the next connection that asks for it: what the Organizations
				// button does, which shows once the app knows more than one organisation
				app.Run(() => ((App)Application.Current).LogoutOfOrganization());
				app.WaitFor("Example Labs");
				app.Tap("Example Labs");
				Assert.DoesNotContain("Field Support", app.WaitFor("group   \"Rooms\""));
				// the home page sets its title 250 ms after a room update, on a page that closing disposes
				Thread.Sleep(500);
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void LogsOnByEmailAndRefusesAWrongPassword()
		{
			using (HostSession app = Phone())
			{
				LogOn(app, "bob@example.com", "wrong");
				app.WaitFor("loginMessage");
				Assert.Contains("(LoginPage)", app.Show());
				app.Type("passwordEntry", "bob-pass");
				app.Tap("buttonVerifyPassword");
				app.WaitFor("(HomePage)");
				Assert.Contains("Bob Baker", app.WaitFor("Design Review"));
				Assert.Empty(app.Errors);
			}
		}

		// Carol has asked Alice (the data file): the asked contact stays in her group, marked pending
		[Fact]
		public void ShowsAContactItAskedAsPending()
		{
			using (HostSession app = Phone())
			{
				LogOn(app, "carol@example.com", "carol-pass");
				app.WaitFor("btnContactsView");
				app.Tap("btnContactsView");
				app.WaitFor("Alice Archer (pending)");
				// the group's add-contact button opens the dialog, and Back closes it without logging out
				app.Tap("person_add_white_24.png");
				app.WaitFor("entryEmailAddress");
				app.Back();
				Assert.DoesNotContain("entryEmailAddress", app.Show());
				Assert.DoesNotContain("Log out now?", app.Show());
				// the profile of a contact with a first name only (the field glasses) shows one initial
				app.Tap("person_white_24.png");
				Assert.Matches("label +\"F\"", app.WaitFor("buddyName"));
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void AGuestEntersTheRoomOfARoomKey()
		{
			using (HostSession app = Phone())
			{
				app.WaitFor("keyLoginButton");
				app.Tap("keyLoginButton");
				app.Type("nameEntry", "Visitor");
				app.Type("keyEntry", "GUEST5001");
				app.Tap("buttonEnterRoom");
				app.WaitFor("(RoomPage)");
				app.WaitFor("Welcome to Design Review");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void ListsTheRoomsOfTheUserAndEntersOne()
		{
			using (HostSession app = Phone())
			{
				LogOn(app, "bob@example.com", "bob-pass");
				string home = app.WaitFor("Design Review");
				Assert.Contains("Field Support", home);
				app.Tap("Design Review");
				app.WaitFor("(RoomPage)");
				app.WaitFor("Welcome to Design Review");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void ChatsInTheRoom()
		{
			using (HostSession app = InTheRoom())
			{
				Menu(app, "Chat");
				app.Type("inputEntry", "valve replaced");
				Assert.Contains("valve replaced", app.WaitFor("Field Glasses 1 |"));
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void SeesThePeopleInTheRoom()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				Menu(app, "People");
				app.WaitFor("Alice Archer");
				Assert.Contains("Field Glasses 1", app.Show());
			}
		}

		[Fact]
		public void RaisesAHandThatOthersSee()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				app.Tap("buttonMore");
				app.Toggle("handUpToggle");
				alice.Room.Wait("OnHandUp", a => (ulong)a[0] == 1004);
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void GetsAQuickKeyForTheRoom()
		{
			using (HostSession app = InTheRoom())
			{
				Menu(app, "Quick key");
				app.WaitFor("dialog: Quick key");
				Assert.True(app.Answer("OK"));
			}
		}

		[Fact]
		public void InvitesSomeoneByEmail()
		{
			using (HostSession app = InTheRoom())
			{
				Menu(app, "Invite to room");
				app.Type("entryEmailAddress", "bob@example.com");
				app.Tap("btnNext");
				app.WaitFor("Participant");
				app.Tap("Participant");
				app.WaitFor("invitation was sent to Bob Baker");
				Assert.True(app.Answer("OK"));
			}
		}

		[Fact]
		public void RecordsTheRoom()
		{
			using (HostSession app = InTheRoom())
			{
				Menu(app, "Start recording");
				app.WaitFor("(DescribeRecording)");
				app.Type("entry_title", "Pump check");
				app.Tap("btn_start_recording");
				app.WaitFor("buttonStopRecording");
				app.Tap("buttonStopRecording");
				app.WaitFor("The recording has been uploaded.");
				Assert.Empty(app.Errors);
			}
		}

		// The room's notices move onto its Settings page while it is open and come back when it disappears.
		[Fact]
		public void UploadsItsLogs()
		{
			using (HostSession app = InTheRoom())
			{
				Menu(app, "Settings");
				app.Back();
				app.WaitFor("buttonMore");
				Menu(app, "Upload logs");
				app.WaitFor("(UploadLogsPage)");
				app.Type("entry_caseId", "4711");
				app.Tap("btn_send");
				app.WaitFor("Logs uploaded");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void KeepsTheSettingsItChanges()
		{
			string folder;
			using (HostSession app = InTheRoom())
			{
				folder = Environment.GetEnvironmentVariable(VSettings.FolderSetting);
				Menu(app, "Settings");
				app.WaitFor("ringtoneToggle");
				app.Toggle("ringtoneToggle");
				app.Toggle("allowUDP_Toggle");
				app.Back();
				app.WaitFor("(RoomPage)");
			}
			// another start reads the settings files again
			string again = Path.Combine(Path.GetTempPath(), "mirobex-jobs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(again);
			foreach (string file in Directory.GetFiles(folder, "*.settings"))
			{
				File.Copy(file, Path.Combine(again, Path.GetFileName(file)));
			}
			using (HostSession app = Start(null, again))
			{
				app.WaitFor("buttonMore");
				Menu(app, "Settings");
				Assert.Matches("ringtoneToggle +switch +off", app.WaitFor("ringtoneToggle"));
				// the user's choice wins over the server's default when the room starts
				Assert.True(app.Run(() => Field<bool>(Application.Current.MainPage.Navigation.NavigationStack.OfType<RoomPage>().Single(), "m_isUDPEnabled")));
			}
		}

		[Fact]
		public void AppliesTheLanguageChosenInSettings()
		{
			// the phone build's room settings offer the languages
			using (HostSession app = Phone())
			{
				LogOn(app, "bob@example.com", "bob-pass");
				app.WaitFor("Design Review");
				app.Tap("Design Review");
				app.WaitFor("buttonMore");
				Menu(app, "Settings");
				app.WaitFor("languagePicker");
				app.Pick("languagePicker", "German");
				app.WaitFor("used after you leave the room");
				Assert.Equal("de-DE", MiroBex.Resx.AppResources.Culture.Name);
				// the other jobs' texts
				MiroBex.Resx.AppResources.Culture = null;
			}
		}

		// glasses that show focus: the D-pad moves it along the room's toolbar, and the centre key presses the button that has it
		[Fact]
		public void SwitchesTheSpeakerOffWithTheDpad()
		{
			Environment.SetEnvironmentVariable("MIROBEX_MANUFACTURER", "Vuzix");
			try
			{
				using (HostSession app = InTheRoom())
				{
					app.WaitFor("File: speaker.png");
					app.Key("right");
					Assert.Matches("buttonSpeaker +button +\\(File: speaker.png\\) \\(focused\\)", app.Show());
					app.Key("right");
					app.Key("left");
					Assert.Matches("buttonSpeaker +button +\\(File: speaker.png\\) \\(focused\\)", app.Show());
					app.Key("center");
					app.WaitFor("speakerOff.png");
					Assert.Empty(app.Errors);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("MIROBEX_MANUFACTURER", null);
			}
		}

		[Fact]
		public void AnswersAYesNoPoll()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				ObjectMsg show = new ObjectMsg(OpMessage.OP_YES_NO_SHOW);
				show.SendGuid(Guid.Empty);
				show.SendUInt64(0);
				show.SendUInt16(0);
				show.SendBool(true);
				alice.loop.Run(() => alice.rc.SendNetworkMessage(show));
				app.WaitFor("Poll");
				Assert.True(app.Answer("OK"));
				alice.Room.Wait("onYesNo", a => (ulong)a[0] == 1004 && (YesNoState)a[1] == YesNoState.YESNO_YES);
			}
		}

		[Fact]
		public void ShowsATimerAnotherUserStarts()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				alice.loop.Run(() => alice.rc.sendTimerStart(Guid.NewGuid(), "Coffee break", "00:05:00", 300, false, DisplayArea.LocalDisplay));
				app.WaitFor("Coffee break");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void ShowsASurveyAnotherUserStarts()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				byte[] survey = Blob(m =>
				{
					m.SendString("");
					m.SendBool(true);
					m.SendBool(true);
					m.SendBool(false);
					m.SendBool(true);
					m.SendUInt32(1);
					m.SendString("Which pump fails most?");
					m.SendUInt32(2);
					m.SendString("P-101");
					m.SendString("P-102");
				});
				Guid id = Guid.NewGuid();
				alice.loop.Run(() =>
				{
					alice.rc.sendSurveyData(id, "Pumps", DisplayArea.LocalDisplay, survey.Length, survey);
					alice.rc.sendSurveyStart(id);
					alice.rc.sendSurveyShare(id, true);
				});
				Assert.Contains("P-102", app.WaitFor("Which pump fails most?"));
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void OpensAnItemOfTheContentList()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				Open(app, alice, "Site notes", CONTENT_TYPE.Notes, Encoding.UTF8.GetBytes("<p>Check the valve seals.</p>"));
				app.WaitFor("Check the valve seals.");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void ShowsTextNotes()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				Open(app, alice, "Readings", CONTENT_TYPE.TaskJsonNotes, Encoding.UTF8.GetBytes("Pressure 4.2 bar"));
				app.WaitFor("Pressure 4.2 bar");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void ShowsATable()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				TableHeader header = new TableHeader { headerId = 1, text = "Pump" };
				TableRow row = new TableRow { rowId = 1 };
				row.cells.Add(new TableCell("Alice", "P-101", 1, 1, 1));
				byte[] table = Blob(m =>
				{
					m.SendUInt16(1);
					m.SendUInt32(2);
					m.SendInt32(1);
					header.send(m);
					m.SendInt32(1);
					row.send(m);
					row.writeCells(m);
				});
				Open(app, alice, "Pumps", CONTENT_TYPE.Table, table);
				app.WaitFor("P-101");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void StepsThroughATaskList()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				// each step shows a photo, kept as the data of another item
				alice.loop.Run(() => alice.rc.DataToContent(Guid.NewGuid(), "Seal photo", CONTENT_TYPE.IMAGE, new byte[64], null, 0, 0));
				DBItem photo = (DBItem)alice.Room.Wait("OnAddContentItem", a => ((DBItem)a[0]).name == "Seal photo")[0];
				Guid id = Guid.NewGuid();
				alice.loop.Run(() => alice.rc.DataToContent(id, "Seal change", CONTENT_TYPE.TaskList, new byte[] { 0 }, null, 0, 0));
				for (int step = 1; step <= 2; step++)
				{
					int n = step;
					byte[] blob = Blob(m =>
					{
						m.SendInt32(n);
						m.SendString("Step " + n);
						m.SendString(n == 1 ? "Close the valve" : "Replace the seal");
					});
					alice.loop.Run(() => alice.rc.Send_AddContentSubitem(new DBSubItem(Guid.NewGuid(), id, alice.rc.roomId, CONTENT_TYPE.eTaskItem, blob, blob.Length, photo.dataID, 64)));
				}
				Open(app, "Seal change");
				app.WaitFor("Close the valve");
				app.Tap("nextButton");
				app.WaitFor("Replace the seal");
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void DrawsAStrokeOnAWhiteboard()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				Menu(app, "Settings");
				app.Toggle("annotationToolbarButtonToggle");
				app.Back();
				app.WaitFor("buttonMore");
				Open(app, alice, "Sketch", CONTENT_TYPE.WhiteboardJson, Encoding.UTF8.GetBytes("{}"));
				app.WaitFor("editWhiteboardButton");
				app.Tap("editWhiteboardButton");
				app.Tap("buttonPencil");
				app.Run(() =>
				{
					RoomPage page = (RoomPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
					Whiteboard.Whiteboard wb = Field<Whiteboard.Whiteboard>(page, "whiteboard");
					NControl.Abstractions.NControlView surface = Field<NControl.Abstractions.NControlView>(wb, "m_drawingSurface");
					surface.TouchesBegan(new[] { new NGraphics.Point(10, 10) });
					surface.TouchesMoved(new[] { new NGraphics.Point(60, 40) });
					surface.TouchesEnded(new[] { new NGraphics.Point(60, 40) });
				});
				alice.Room.Wait("OnAddContentSubItem", a => ((DBSubItem)a[0]).type == CONTENT_TYPE.ANNOTATION);
				Assert.Empty(app.Errors);
			}
		}

		[Fact]
		public void LogsOutToTheLogOnPage()
		{
			using (HostSession app = Phone())
			{
				LogOn(app, "bob@example.com", "bob-pass");
				app.WaitFor("btnAppMenu");
				app.Tap("btnAppMenu");
				app.Tap("labelLogOut");
				app.WaitFor("Log out now?");
				Assert.True(app.Answer("OK"));
				app.WaitFor("(LoginPage)");
				Assert.Contains("emailEntry", app.Show());
			}
		}

		[Fact]
		public void ShowsANotificationAndAcknowledgesIt()
		{
			m_server.data.notifications.Add(new Notification { id = 41, user = 1002, url = "Maintenance", headline = "Pump outage", message = "Line 2 is down until noon.", expires = true });
			using (HostSession app = Phone())
			{
				LogOn(app, "bob@example.com", "bob-pass");
				app.WaitFor("alert: Pump outage - Line 2 is down until noon. [OK]");
				Assert.True(app.Answer("OK"));
				for (int i = 0; i < 100 && m_server.data.notifications.Exists(n => n.id == 41); i++)
				{
					Thread.Sleep(100);
				}
				Assert.DoesNotContain(m_server.data.notifications, n => n.id == 41);
			}
		}

		[Fact]
		public void AnEmptyRoomShowsNoContent()
		{
			using (HostSession app = InTheRoom())
			{
				Thread.Sleep(1500);
				Assert.DoesNotContain("cannot be shown", app.WaitFor("buttonMore"));
			}
		}

		[Fact]
		public void AsksOnceForAnItemWhoseDataIsEmpty()
		{
			// an item whose data the server does not hold
			var rooms = (System.Collections.IDictionary)typeof(Server).GetField("m_rooms", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(m_server);
			((RoomServer.RoomState)rooms[5002UL]).items.Add(new DBItem { itemID = Guid.NewGuid(), dataID = Guid.NewGuid(), name = "Blank page", type = CONTENT_TYPE.Notes });
			using (HostSession app = InTheRoom())
			{
				StringWriter log = new StringWriter();
				TextWriter console = Console.Out;
				Console.SetOut(TextWriter.Synchronized(log));
				try
				{
					Menu(app, "Content");
					app.WaitFor("Blank page");
					app.Tap("Blank page");
					Thread.Sleep(1000);
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Single(Regex.Matches(log.ToString(), "content for 1004: data "));
			}
		}

		// Alice, the second user of the room, is told she may try a peer link and (as the room
		// page does) invites the glasses, which accept: the two clients link directly.
		[Fact]
		public void LinksPeerToPeerWithTheOtherUserOfTheRoom()
		{
			using (HostSession app = InTheRoom())
			using (Client alice = Alice())
			{
				alice.Room.Wait("OnRequestP2P");
				alice.loop.Run(() => alice.rc.TurnOnP2Pmode());
				alice.Room.Wait("OnP2Pstatus", a => (bool)a[0]);
				Assert.True(alice.rc.HaveP2P());
				Assert.Empty(app.Errors);
			}
		}
	}
}
