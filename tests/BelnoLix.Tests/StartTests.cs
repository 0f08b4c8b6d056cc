using System.Linq;
using Android.App;
using DrameTia;
using Xunit;

namespace BelnoLix.Tests
{
	public class StartTests
	{
		[Fact]
		public void LauncherOpensTheLoginScreen()
		{
			using (var app = new AppFixture())
			{
				app.Launch();

				Assert.IsType<LoginActivity>(Host.Top);
				Assert.Single(Host.Stack);
			}
		}

		[Fact]
		public void ConfigurationKeepsAddressAndPortAcrossARestart()
		{
			using (var app = new AppFixture())
			{
				app.Launch();
				app.Configure();

				// Clearing Initialized makes the restarted app read its settings from the data dir
				// again rather than from memory.
				Host.Reset();
				Config.Initialized = false;
				Host.Boot(typeof(BelnoLix.Resource).Assembly, app.DataDir);
				var screen = app.Do("start ConfigurationActivity");

				Assert.Contains("configurationLayout_etServerId \"127.0.0.1\"", screen);
				// The port is shown in the company id field.
				Assert.Contains("configurationLayout_etCompanyId \"" + app.Port + "\"", screen);
			}
		}

		[Fact]
		public void RightPasswordSignsInAndTheLicenceCheckRefusesTheServer()
		{
			using (var app = new AppFixture())
			{
				var screen = app.SignIn("admin", "admin123");

				// Sign-in itself succeeds: salesman and company are set even though the licence
				// check refuses the server.
				Assert.Contains("You are not allowed to use this application", screen);
				Assert.IsType<LoginActivity>(Host.Top);
				Assert.Equal(1, Config.SalesmanId);
				Assert.Equal("Alex Admin", Config.SalesmanName);
				Assert.Equal("ElmeTro Distribution", CompanyInfo.SelectedCompany.CompanyName);
				Assert.Contains(app.Server.Log, x => x.Contains("SalesmanDeviceInfoCommand"));
			}
		}

		[Theory]
		[InlineData("admin", "wrong", "Invalid Password.")]
		[InlineData("nobody", "pass", "Invalid Username.")]
		[InlineData("inactive", "pass", "This account is inactive.")]
		[InlineData("norole", "pass", "This user doesn't have warehouse permission.")]
		public void SignInErrorsShowTheirMessage(string user, string password, string message)
		{
			using (var app = new AppFixture())
			{
				var screen = app.SignIn(user, password);

				Assert.Contains("message: " + message, screen);
				Assert.DoesNotContain("You are not allowed", screen);
				// A failed sign-in leaves no salesman set.
				Assert.Equal(0, Config.SalesmanId);
			}
		}

		[Fact]
		public void LoadingForMainDownloadsTheDataAndOpensTheModulesTheUserMayUse()
		{
			using (var app = new AppFixture())
			{
				// Set before the download, so the user may pick but not receive: the receipt tile
				// below stays on the main menu.
				app.Server.State["users"].ById(1).Set("permissions", "picking,transfer");

				var screen = app.OpenMainMenu();

				Assert.IsType<NewMainActivity>(Host.Top);
				Assert.Contains("welcome \"Welcome, Alex Admin\"", screen);
				Assert.Contains("txtVersion \"Version: ", screen);
				Assert.Equal(app.Server.State["categories"].Rows.Count, DatabaseEx.GetCategories().Count);
				Assert.Equal(2, WarehouseAssignedToUser.List.Count);

				app.Do("tap itemReceiptLayout");
				Assert.IsType<NewMainActivity>(Host.Top);
				app.Do("tap pickLayout");
				Assert.IsType<NewOrderHeaderActivity>(Host.Top);
			}
		}

		[Fact]
		public void MainMenuUpdatesSettingsAndLogsOut()
		{
			using (var app = new AppFixture())
			{
				app.OpenMainMenu();
				// Changed after the menu opened. The update must fetch it and switch cycle
				// counting off.
				app.Server.State["users"].ById(1).Set("permissions", "picking");

				app.Do("tap updateLayout");
				Assert.False(Config.EnableCycleCount);
				app.Do("tap cycleCountLayout");
				Assert.IsType<NewMainActivity>(Host.Top);

				var screen = app.Do("tap logoutLayout");
				Assert.Contains("message: " + "Do you want to log out?", screen);
				app.Do("dialog positive");
				Assert.IsType<LoginActivity>(Host.Top);
			}
		}

		[Fact]
		public void UpdateDataDialogReloadsTheCheckedData()
		{
			using (var app = new AppFixture())
			{
				app.OpenMainMenu();
				app.Do("tap switchWarehouseLayout");

				var screen = app.Do("menu menu_invalidate");
				Assert.Contains("title: Update Data", screen);
				app.Do("check checkBoxCategories");
				screen = app.Do("dialog positive");

				Assert.IsType<NewMainActivity>(Host.Top);
				Assert.Contains(app.Server.Log, x => x.Contains("WarehouseProductCategoriesCommand"));
			}
		}
	}
}
