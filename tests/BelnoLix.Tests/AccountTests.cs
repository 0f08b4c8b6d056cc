using System.IO;
using System.Linq;
using Android.App;
using DrameTia;
using Xunit;

namespace BelnoLix.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// The code the server stored for the user, so a test can type the real one without knowing
		/// it in advance.
		/// </summary>
		static string CodeOf(AppFixture app, string user) => app.Server.State["users"].Find("username", user)["code"];

		/// <summary>
		/// Fills boxes code1 to code4 with one character each, so the code needs at least four;
		/// returns the screen after verifying.
		/// </summary>
		static string TypeCode(AppFixture app, string code)
		{
			app.Do("tap code1Layout");
			for (int i = 0; i < 4; i++)
				app.Do("type code" + (i + 1) + " " + code[i]);
			return app.Do("tap verifyButton");
		}

		[Fact]
		public void ResetPasswordAtSignInChangesThePassword()
		{
			using (var app = new AppFixture())
			{
				// A user that must reset its password lands on step 2 of the reset instead of the
				// main menu.
				var screen = app.SignIn("resetme", "pass");
				Assert.IsType<ResetPasswordStep2Activity>(Host.Top);
				Assert.Contains("resetme@elmetro.example", screen);

				screen = TypeCode(app, CodeOf(app, "resetme"));
				Assert.True(Host.Top is ResetPasswordStep3Activit, screen);
				app.Do("tap newPasswordLayout");
				app.Do("type newPasswordET NewPass#2026");
				app.Do("tap confirmPasswordLayout");
				app.Do("type confirmPasswordET NewPass#2026");
				app.Do("tap saveButton");

				Assert.IsType<NewMainActivity>(Host.Top);
				var user = app.Server.State["users"].Find("username", "resetme");
				Assert.Equal("NewPass#2026", user["password"]);
				// Saving the new password also clears the server's reset flag.
				Assert.False(user.Bool("resetpassword"));
			}
		}

		[Fact]
		public void WrongCodeAndMismatchedPasswordsAreRefused()
		{
			using (var app = new AppFixture())
			{
				app.SignIn("resetme", "pass");
				// This always differs from the stored code: 0000, or 1111 when the stored code is
				// 0000.
				string wrong = CodeOf(app, "resetme") == "0000" ? "1111" : "0000";

				var screen = TypeCode(app, wrong);
				Assert.Contains("message: The user name or the verification code is not valid.", screen);
				Assert.IsType<ResetPasswordStep2Activity>(Host.Top);

				// The refusal is closed before the right code is typed.
				app.Do("dialog positive");
				TypeCode(app, CodeOf(app, "resetme"));
				app.Do("tap newPasswordLayout");
				app.Do("type newPasswordET NewPass#2026");
				app.Do("tap confirmPasswordLayout");
				app.Do("type confirmPasswordET NewPass#2027");
				screen = app.Do("tap saveButton");

				Assert.Contains("message: Those passwords do not match.", screen);
				// Mismatched passwords leave the stored password unchanged.
				Assert.Equal("pass", app.Server.State["users"].Find("username", "resetme")["password"]);
			}
		}

		[Fact]
		public void SwitchWarehouseServesTheChosenWarehouse()
		{
			using (var app = new AppFixture())
			{
				var main = app.OpenMainMenu();
				Assert.True(Host.Top is NewMainActivity, main);
				var screen = app.Do("tap switchWarehouseLayout");
				Assert.True(screen.Contains("Main Warehouse"), screen);
				Assert.Contains("North Warehouse", screen);

				// Item 1 is the list's second row; saving it makes warehouse 2 the current one of
				// user 1, both on the server and on the phone.
				app.Do("item switchWarehouseList 1");
				app.Do("tap saveWereHouseBtn");

				Assert.IsType<NewMainActivity>(Host.Top);
				Assert.Equal(2, app.Server.State["users"].ById(1).Int("currentwarehouse"));
				Assert.True(WarehouseAssignedToUser.List.Single(x => x.Id == 2).CurrentWarehouse);
			}
		}

		[Fact]
		public void SendLogAndExportDataReachTheServer()
		{
			using (var app = new AppFixture())
			{
				app.OpenMainMenu();
				app.Do("tap logLayout");
				app.Do("tap exportLayout");

				// The server keeps each upload in a received folder beside its data file, with the
				// kind first in the name.
				var received = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(app.Server.DataFile), "received"));
				Assert.Contains(received, x => Path.GetFileName(x).StartsWith("log-1-"));
				Assert.Contains(received, x => Path.GetFileName(x).StartsWith("data-1-"));
			}
		}

		[Fact]
		public void EmailSupportNeedsNameAndCompanyThenHandsTheMailToTheSystem()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				app.Do("start EmailSupportActivity");
				var screen = app.Do("tap okButton");
				Assert.Contains("Please enter your name and company.", screen);
				// Closes the refusal; the mail is only handed on once name and company are both
				// filled.
				app.Do("dialog positive");

				app.Do("type editText1 Ann Lee");
				app.Do("type editText2 Acme");
				app.Do("tap okButton");

				// The mail leaves as the last ACTION_SEND intent handed to the system, not through
				// the server.
				var mail = Host.SystemIntents.Last();
				Assert.Equal(Android.Content.Intent.ActionSend, mail.Action);
				Assert.Contains("Company Name: Acme", mail.GetStringExtra(Android.Content.Intent.ExtraText));
			}
		}
	}
}
